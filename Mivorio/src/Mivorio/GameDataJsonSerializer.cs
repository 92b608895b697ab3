/*
 * Static wrappers around Newtonsoft.Json that use GameDataJsonSerializerSettings.Value unless
 * settings are passed in. Serialization writes tab-indented text with the invariant culture.
 * DeserializeList parses a JSON array element by element and skips comment tokens. Populate fills
 * an existing object instead of creating a new one.
 */
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Text;
using PelvarelLib.GameData;
using System;

namespace Mivorio
{
	public class GameDataJsonSerializer
	{
		public static string Serialize(object value)
		{
			return Serialize(value, Formatting.Indented, GameDataJsonSerializerSettings.Value);
		}

		public static string Serialize(object value, Formatting formatting)
		{
			return Serialize(value, formatting, GameDataJsonSerializerSettings.Value);
		}

		/// <summary>
		/// The tab character with an indentation of 1 applies only when formatting is Indented. The
		/// invariant culture stops locale-specific number or date text. Disposing the JSON writer
		/// flushes it, and the text is then read from the StringWriter.
		/// </summary>
		public static string Serialize(object value, Formatting formatting, JsonSerializerSettings settings)
		{
			JsonSerializer jsonSerializer = JsonSerializer.Create(settings);

			StringBuilder sb = new StringBuilder(1024);
			StringWriter sw = new StringWriter(sb, CultureInfo.InvariantCulture);
			using (JsonTextWriter jsonWriter = new JsonTextWriter(sw))
			{
				jsonWriter.Formatting = formatting;

				jsonWriter.IndentChar = '\t';
				jsonWriter.Indentation = 1;

				jsonSerializer.Serialize(jsonWriter, value);
			}
			return sw.ToString();
		}

		public static T Deserialize<T>(string value)
		{
			return JsonConvert.DeserializeObject<T>(value, GameDataJsonSerializerSettings.Value);
		}

		public static T Deserialize<T>(string value, JsonSerializerSettings settings)
		{
			return JsonConvert.DeserializeObject<T>(value, settings);
		}

		public static T Deserialize<T>(JsonReader jsonReader)
		{
			var jsonSerializer = JsonSerializer.Create(GameDataJsonSerializerSettings.Value);
			return jsonSerializer.Deserialize<T>(jsonReader);
		}

		public static T Deserialize<T>(JsonReader jsonReader, JsonSerializerSettings settings)
		{
			var jsonSerializer = JsonSerializer.Create(settings);
			return jsonSerializer.Deserialize<T>(jsonReader);
		}

		public static object Deserialize(string value, Type type)
		{
			return JsonConvert.DeserializeObject(value, type, GameDataJsonSerializerSettings.Value);
		}

		public static object Deserialize(string value, Type type, JsonSerializerSettings settings)
		{
			return JsonConvert.DeserializeObject(value, type, settings);
		}

		/// <summary>
		/// The input must be a JSON array, or JArray.Parse throws. Each element is converted by a
		/// serializer built from the default settings. Comment tokens in the array are skipped: an
		/// array of 1, a comment and 2 gives a list of two items.
		/// </summary>
		public static List<T> DeserializeList<T>(string value)
		{
			var listOfT = new List<T>();

			var jsonSerializer = JsonSerializer.Create(GameDataJsonSerializerSettings.Value);
			var jArray = JArray.Parse(value);
			
			foreach (JToken token in jArray)
			{
				if (token.Type == JTokenType.Comment)
					continue;
				
				listOfT.Add(token.ToObject<T>(jsonSerializer));
			}
			
			return listOfT;
		}

		/// <summary>
		/// Existing values on target are overwritten only for properties present in the JSON;
		/// others keep their values.
		/// </summary>
		public static void Populate(string value, object target)
		{
			JsonConvert.PopulateObject(value, target, GameDataJsonSerializerSettings.Value);
		}

		public static void Populate(string value, object target, JsonSerializerSettings settings)
		{
			JsonConvert.PopulateObject(value, target, settings);
		}
	}
}
