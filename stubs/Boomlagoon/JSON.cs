// Stands in for Boomlagoon.JSON (JSONObject, JSONArray, JSONValue): working replacement, parsing handed on to System.Text.Json.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Globalization;
using System.Text;
using System.Text.Encodings.Web;
using System.Text.Json;

namespace Boomlagoon.JSON
{
	public class JSONValue
	{
		public JSONValueType Type { get; private set; }
		public string Str { get; private set; }
		public double Number { get; private set; }
		public JSONObject Obj { get; private set; }
		public JSONArray Array { get; private set; }
		public bool Boolean { get; private set; }

		private JSONValue(JSONValueType type) { Type = type; }

		public static implicit operator JSONValue(string value) { return new JSONValue(value == null ? JSONValueType.Null : JSONValueType.String) { Str = value }; }
		public static implicit operator JSONValue(double value) { return new JSONValue(JSONValueType.Number) { Number = value }; }
		public static implicit operator JSONValue(bool value) { return new JSONValue(JSONValueType.Boolean) { Boolean = value }; }
		public static implicit operator JSONValue(JSONObject value) { return new JSONValue(value == null ? JSONValueType.Null : JSONValueType.Object) { Obj = value }; }
		public static implicit operator JSONValue(JSONArray value) { return new JSONValue(value == null ? JSONValueType.Null : JSONValueType.Array) { Array = value }; }

		internal static JSONValue FromElement(JsonElement element)
		{
			switch (element.ValueKind)
			{
				case JsonValueKind.Object: return JSONObject.FromElement(element);
				case JsonValueKind.Array: return JSONArray.FromElement(element);
				case JsonValueKind.String: return element.GetString();
				case JsonValueKind.Number: return element.GetDouble();
				case JsonValueKind.True: return true;
				case JsonValueKind.False: return false;
				default: return new JSONValue(JSONValueType.Null);
			}
		}

		internal static void Write(StringBuilder text, JSONValue value)
		{
			switch (value == null ? JSONValueType.Null : value.Type)
			{
				case JSONValueType.String: WriteString(text, value.Str); break;
				case JSONValueType.Number: text.Append(value.Number.ToString("R", CultureInfo.InvariantCulture)); break;
				case JSONValueType.Object: value.Obj.Write(text); break;
				case JSONValueType.Array: value.Array.Write(text); break;
				case JSONValueType.Boolean: text.Append(value.Boolean ? "true" : "false"); break;
				default: text.Append("null"); break;
			}
		}

		internal static void WriteString(StringBuilder text, string value)
		{
			text.Append('"').Append(JsonEncodedText.Encode(value, JavaScriptEncoder.UnsafeRelaxedJsonEscaping).Value).Append('"');
		}

		public override string ToString()
		{
			StringBuilder text = new StringBuilder();
			Write(text, this);
			return text.ToString();
		}
	}

	public class JSONObject : IEnumerable<KeyValuePair<string, JSONValue>>
	{
		private readonly OrderedDictionary<string, JSONValue> values = new OrderedDictionary<string, JSONValue>();

		public JSONValue this[string key]
		{
			get { JSONValue value; return values.TryGetValue(key, out value) ? value : null; }
			set { values[key] = value; }
		}

		public void Add(string key, JSONValue value) { values[key] = value; }

		public bool ContainsKey(string key) { return values.ContainsKey(key); }

		public string GetString(string key) { JSONValue value = this[key]; return value == null ? null : value.Str; }
		public double GetNumber(string key) { JSONValue value = this[key]; return value == null ? 0 : value.Number; }
		public bool GetBoolean(string key) { JSONValue value = this[key]; return value != null && value.Boolean; }
		public JSONObject GetObject(string key) { JSONValue value = this[key]; return value == null ? null : value.Obj; }
		public JSONArray GetArray(string key) { JSONValue value = this[key]; return value == null ? null : value.Array; }

		public static JSONObject Parse(string text)
		{
			try
			{
				using (JsonDocument document = JsonDocument.Parse(text, new JsonDocumentOptions { AllowTrailingCommas = true, CommentHandling = JsonCommentHandling.Skip }))
				{
					return document.RootElement.ValueKind == JsonValueKind.Object ? FromElement(document.RootElement) : null;
				}
			}
			catch (Exception)
			{
				return null;
			}
		}

		internal static JSONObject FromElement(JsonElement element)
		{
			JSONObject result = new JSONObject();
			foreach (JsonProperty property in element.EnumerateObject())
			{
				result.values[property.Name] = JSONValue.FromElement(property.Value);
			}
			return result;
		}

		internal void Write(StringBuilder text)
		{
			text.Append('{');
			bool first = true;
			foreach (KeyValuePair<string, JSONValue> pair in values)
			{
				if (!first) text.Append(',');
				first = false;
				JSONValue.WriteString(text, pair.Key);
				text.Append(':');
				JSONValue.Write(text, pair.Value);
			}
			text.Append('}');
		}

		public IEnumerator<KeyValuePair<string, JSONValue>> GetEnumerator() { return values.GetEnumerator(); }
		IEnumerator IEnumerable.GetEnumerator() { return GetEnumerator(); }

		public override string ToString()
		{
			StringBuilder text = new StringBuilder();
			Write(text);
			return text.ToString();
		}
	}

	public class JSONArray : IEnumerable<JSONValue>
	{
		private readonly List<JSONValue> values;

		public JSONArray() { values = new List<JSONValue>(); }

		public JSONArray(JSONArray array) { values = new List<JSONValue>(array.values); }

		public JSONValue this[int index] { get { return values[index]; } }

		public int Length { get { return values.Count; } }

		public void Add(JSONValue value) { values.Add(value); }

		public void Remove(int index) { values.RemoveAt(index); }

		internal static JSONArray FromElement(JsonElement element)
		{
			JSONArray result = new JSONArray();
			foreach (JsonElement item in element.EnumerateArray())
			{
				result.values.Add(JSONValue.FromElement(item));
			}
			return result;
		}

		internal void Write(StringBuilder text)
		{
			text.Append('[');
			for (int i = 0; i < values.Count; i++)
			{
				if (i > 0) text.Append(',');
				JSONValue.Write(text, values[i]);
			}
			text.Append(']');
		}

		public IEnumerator<JSONValue> GetEnumerator() { return values.GetEnumerator(); }
		IEnumerator IEnumerable.GetEnumerator() { return GetEnumerator(); }

		public override string ToString()
		{
			StringBuilder text = new StringBuilder();
			Write(text);
			return text.ToString();
		}
	}
}
