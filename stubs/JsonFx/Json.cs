// Replacement for JsonFx's JsonReader and JsonWriter (JsonFx is not served by NuGet): the two
// static calls that the project makes, handing on to System.Text.Json.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Reflection;
using System.Text;
using System.Text.Json;

namespace JsonFx.Json
{
	/// <summary>Writes objects as JSON: dictionaries and public fields/properties as objects, lists as arrays, enums as their names.</summary>
	public class JsonWriter
	{
		public static string Serialize(object value)
		{
			using (MemoryStream stream = new MemoryStream())
			{
				using (Utf8JsonWriter writer = new Utf8JsonWriter(stream))
					Write(writer, value, 0);
				return Encoding.UTF8.GetString(stream.ToArray());
			}
		}

		static void Write(Utf8JsonWriter writer, object value, int depth)
		{
			if (depth > 64)
				throw new InvalidOperationException("JsonWriter: the object graph is too deep (a cycle?)");
			switch (value)
			{
				case null: writer.WriteNullValue(); return;
				case string s: writer.WriteStringValue(s); return;
				case char c: writer.WriteStringValue(c.ToString()); return;
				case bool b: writer.WriteBooleanValue(b); return;
				case Enum e: writer.WriteStringValue(e.ToString()); return;
				case DateTime d: writer.WriteStringValue(d.ToString("o", CultureInfo.InvariantCulture)); return;
				case float f: writer.WriteNumberValue(f); return;
				case double d: writer.WriteNumberValue(d); return;
				case decimal m: writer.WriteNumberValue(m); return;
				case int _: case long _: case short _: case byte _: case sbyte _: case ushort _: case uint _:
					writer.WriteNumberValue(Convert.ToInt64(value, CultureInfo.InvariantCulture)); return;
				case ulong u: writer.WriteNumberValue(u); return;
				case IDictionary dict:
					writer.WriteStartObject();
					foreach (DictionaryEntry entry in dict)
					{
						writer.WritePropertyName(Convert.ToString(entry.Key, CultureInfo.InvariantCulture));
						Write(writer, entry.Value, depth + 1);
					}
					writer.WriteEndObject();
					return;
				case IEnumerable list:
					writer.WriteStartArray();
					foreach (object item in list)
						Write(writer, item, depth + 1);
					writer.WriteEndArray();
					return;
			}

			writer.WriteStartObject();
			Type type = value.GetType();
			// Every public field here, and every readable and writable property below, is written
			// whatever attributes it carries; JsonFx's own writer leaves out members marked
			// JsonIgnore.
			foreach (FieldInfo field in type.GetFields(BindingFlags.Public | BindingFlags.Instance))
			{
				writer.WritePropertyName(field.Name);
				Write(writer, field.GetValue(value), depth + 1);
			}
			foreach (PropertyInfo property in type.GetProperties(BindingFlags.Public | BindingFlags.Instance))
			{
				if (!property.CanRead || !property.CanWrite || property.GetIndexParameters().Length > 0)
					continue;
				writer.WritePropertyName(property.Name);
				Write(writer, property.GetValue(value), depth + 1);
			}
			writer.WriteEndObject();
		}
	}

	/// <summary>Reads JSON into plain objects: Dictionary&lt;string, object&gt;, arrays (typed by their items, see ToArray), string, bool, int/long/double and null.</summary>
	public class JsonReader
	{
		public static object Deserialize(string json)
		{
			using (JsonDocument document = JsonDocument.Parse(json))
				return Read(document.RootElement);
		}

		static object Read(JsonElement element)
		{
			switch (element.ValueKind)
			{
				case JsonValueKind.Object:
					Dictionary<string, object> dict = new Dictionary<string, object>();
					foreach (JsonProperty property in element.EnumerateObject())
						dict[property.Name] = Read(property.Value);
					return dict;
				case JsonValueKind.Array:
					List<object> items = new List<object>();
					foreach (JsonElement item in element.EnumerateArray())
						items.Add(Read(item));
					return ToArray(items);
				case JsonValueKind.String: return element.GetString();
				case JsonValueKind.True: return true;
				case JsonValueKind.False: return false;
				case JsonValueKind.Number:
					int i;
					if (element.TryGetInt32(out i)) return i;
					long l;
					if (element.TryGetInt64(out l)) return l;
					return element.GetDouble();
				default: return null;
			}
		}

		/// <summary>An array typed by its items when they share one type (whole numbers with
		/// others as double[]), else object[].</summary>
		static Array ToArray(List<object> items)
		{
			Type type = null;
			foreach (object item in items)
			{
				Type itemType = item == null ? typeof(object) : item.GetType();
				if (type == null || type == itemType)
					type = itemType;
				else if (IsNumber(type) && IsNumber(itemType))
					type = typeof(double);
				else
					type = typeof(object);
			}
			Array array = Array.CreateInstance(type ?? typeof(object), items.Count);
			for (int i = 0; i < items.Count; i++)
				array.SetValue(type == typeof(double) ? Convert.ToDouble(items[i], CultureInfo.InvariantCulture) : items[i], i);
			return array;
		}

		static bool IsNumber(Type type)
		{
			return type == typeof(int) || type == typeof(long) || type == typeof(double);
		}
	}
}
