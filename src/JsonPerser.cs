/*
 * Turns a JSON object string into a Dictionary<string, object>, converting each value recursively.
 * Strings become string, numbers become decimal, booleans become bool and null stays null. Arrays
 * become lists, and nested objects become dictionaries by re-parsing their raw text. Null or empty
 * input returns an empty dictionary.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using System.Text.Json;

namespace NiconicoIDExtractor
{
    public class JsonPerser
    {
        public static Dictionary<string, object> Parse(string json)
        {
            if (!string.IsNullOrEmpty(json))
            {
                // The top-level JSON must be an object, since JsonSerializer cannot bind other
                // shapes to a dictionary; the literal null yields null, which the following check
                // handles.
                var parseData = JsonSerializer.Deserialize<Dictionary<string, JsonElement>>(json);
                if (parseData is not null)
                {
                    return parseData.Select(data => (data.Key, ParseJsonElement(data.Value))).ToDictionary(data => data.Key, data => data.Item2);
                }
            }

            return new Dictionary<string, object>();
        }

        static object? ParseJsonElement(JsonElement elem)
        {
            switch (elem.ValueKind)
            {
                case JsonValueKind.String:
                    return elem.GetString();

                case JsonValueKind.Number:
                    // GetDecimal throws FormatException for numbers that do not fit in decimal.
                    return elem.GetDecimal();

                case JsonValueKind.False:
                    return false;

                case JsonValueKind.True:
                    return true;

                case JsonValueKind.Array:
                    return elem.EnumerateArray().Select(ParseJsonElement).ToList();

                case JsonValueKind.Null:
                    return null;

                case JsonValueKind.Object:
                    // Serializes the nested object back to raw text and parses it as a new
                    // top-level object.
                    return Parse(elem.GetRawText());

                default:
                    // Reached for JsonValueKind.Undefined.
                    throw new NotSupportedException();
            }
        }
    }
}
