using System;
using System.Globalization;
using System.Numerics;
using Newtonsoft.Json;

namespace Domain
{
    /// <summary>
    /// Reads a BigInteger from a JSON number or string, and writes it as a string.
    /// </summary>
    public class BigIntegerJsonConvertor : JsonConverter
    {
        public override bool CanConvert(Type objectType)
        {
            return objectType == typeof(BigInteger);
        }

        public override object ReadJson(JsonReader reader, Type objectType, object existingValue, JsonSerializer serializer)
        {
            return BigInteger.Parse(Convert.ToString(reader.Value, CultureInfo.InvariantCulture), CultureInfo.InvariantCulture);
        }

        public override void WriteJson(JsonWriter writer, object value, JsonSerializer serializer)
        {
            writer.WriteValue(((BigInteger)value).ToString(CultureInfo.InvariantCulture));
        }
    }
}
