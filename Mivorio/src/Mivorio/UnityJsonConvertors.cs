using System;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using UnityEngine;

namespace Mivorio
{
    // Game data and map JSON hold Unity's structs as objects of their fields, e.g.
    // {"x": 1, "y": 2}. A field left out reads as 0.

    public class Vector2JsonConvertor : JsonConverter
    {
        /// <summary>
        /// Matches only Vector2 itself. Every converter here compares the exact type in the same
        /// way.
        /// </summary>
        public override bool CanConvert(Type objectType)
        {
            return objectType == typeof(Vector2);
        }

        public override object ReadJson(JsonReader reader, Type objectType, object existingValue, JsonSerializer serializer)
        {
            // JObject.Load needs a JSON object at this point, so a null or an array token here
            // throws.
            var o = JObject.Load(reader);
            return new Vector2(o.Value<float>("x"), o.Value<float>("y"));
        }

        public override void WriteJson(JsonWriter writer, object value, JsonSerializer serializer)
        {
            var v = (Vector2)value;
            // The anonymous object's property names become the JSON keys, so they must stay the
            // same as the keys ReadJson reads.
            serializer.Serialize(writer, new { v.x, v.y });
        }
    }

    public class Vector3JsonConvertor : JsonConverter
    {
        public override bool CanConvert(Type objectType)
        {
            return objectType == typeof(Vector3);
        }

        public override object ReadJson(JsonReader reader, Type objectType, object existingValue, JsonSerializer serializer)
        {
            var o = JObject.Load(reader);
            return new Vector3(o.Value<float>("x"), o.Value<float>("y"), o.Value<float>("z"));
        }

        public override void WriteJson(JsonWriter writer, object value, JsonSerializer serializer)
        {
            var v = (Vector3)value;
            serializer.Serialize(writer, new { v.x, v.y, v.z });
        }
    }

    public class Vector4JsonConvertor : JsonConverter
    {
        public override bool CanConvert(Type objectType)
        {
            return objectType == typeof(Vector4);
        }

        public override object ReadJson(JsonReader reader, Type objectType, object existingValue, JsonSerializer serializer)
        {
            var o = JObject.Load(reader);
            return new Vector4(o.Value<float>("x"), o.Value<float>("y"), o.Value<float>("z"), o.Value<float>("w"));
        }

        public override void WriteJson(JsonWriter writer, object value, JsonSerializer serializer)
        {
            var v = (Vector4)value;
            serializer.Serialize(writer, new { v.x, v.y, v.z, v.w });
        }
    }

    public class RectJsonConvertor : JsonConverter
    {
        public override bool CanConvert(Type objectType)
        {
            return objectType == typeof(Rect);
        }

        public override object ReadJson(JsonReader reader, Type objectType, object existingValue, JsonSerializer serializer)
        {
            var o = JObject.Load(reader);
            // Rect uses "width" and "height" as keys, e.g. {"x":0,"y":0,"width":10,"height":5},
            // which match the property names written below.
            return new Rect(o.Value<float>("x"), o.Value<float>("y"), o.Value<float>("width"), o.Value<float>("height"));
        }

        public override void WriteJson(JsonWriter writer, object value, JsonSerializer serializer)
        {
            var r = (Rect)value;
            serializer.Serialize(writer, new { r.x, r.y, r.width, r.height });
        }
    }

    public class ColorJsonConvertor : JsonConverter
    {
        public override bool CanConvert(Type objectType)
        {
            return objectType == typeof(Color);
        }

        public override object ReadJson(JsonReader reader, Type objectType, object existingValue, JsonSerializer serializer)
        {
            var o = JObject.Load(reader);
            // A colour without "a" reads alpha 0, so {"r":1,"g":0,"b":0} loads as fully
            // transparent red.
            return new Color(o.Value<float>("r"), o.Value<float>("g"), o.Value<float>("b"), o.Value<float>("a"));
        }

        public override void WriteJson(JsonWriter writer, object value, JsonSerializer serializer)
        {
            var c = (Color)value;
            serializer.Serialize(writer, new { c.r, c.g, c.b, c.a });
        }
    }

    public class Color32JsonConvertor : JsonConverter
    {
        public override bool CanConvert(Type objectType)
        {
            return objectType == typeof(Color32);
        }

        public override object ReadJson(JsonReader reader, Type objectType, object existingValue, JsonSerializer serializer)
        {
            var o = JObject.Load(reader);
            // Each channel is converted to a byte, so a value outside 0 to 255 fails instead of
            // wrapping.
            return new Color32(o.Value<byte>("r"), o.Value<byte>("g"), o.Value<byte>("b"), o.Value<byte>("a"));
        }

        public override void WriteJson(JsonWriter writer, object value, JsonSerializer serializer)
        {
            var c = (Color32)value;
            serializer.Serialize(writer, new { c.r, c.g, c.b, c.a });
        }
    }
}
