// Stand-in for the game's backend: reading the game's JsonUtility output and writing what its JsonUtility reads.
// Unity's JsonUtility writes every field, so a field the game did not set reads as 0, false or "" here too; 64-bit ids
// travel as the game's jsonlong {h: high 32 bits, l: low 32 bits, u: 1 for unsigned}; a double that is not finite
// travels as the string "NaN", "Infinity" or "-Infinity".
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Text.Encodings.Web;
using System.Text.Json;
using System.Text.Json.Nodes;

namespace Server
{
    /// <summary>
    /// Static helpers that read fields of System.Text.Json elements and build JsonNodes, where
    /// every reader returns a default (0, false, null or an empty array) instead of throwing when
    /// the value is not an object, the property is missing or the kind does not match. Int
    /// truncates fractional numbers and wraps integers outside the int range, and ULong reads h and
    /// l back as unsigned halves, so Long(4294967295) writes l as -1 and ULong restores 4294967295.
    /// </summary>
    public static class Json
    {
        /// <summary>
        /// Writes text as it is, without escaping quotes and non-ASCII letters as \uXXXX (both forms are JSON).
        /// </summary>
        public static readonly JsonSerializerOptions WriteOptions = new JsonSerializerOptions { Encoder = JavaScriptEncoder.UnsafeRelaxedJsonEscaping };

        public static JsonObject Long(ulong _value)
        {
            return new JsonObject
            {
                ["h"] = (int)(_value >> 32),
                ["l"] = (int)(_value & 0xffffffff),
                ["u"] = 1
            };
        }

        public static JsonNode Number(double _value)
        {
            if (double.IsNaN(_value))
            {
                return JsonValue.Create("NaN");
            }
            if (double.IsInfinity(_value))
            {
                return JsonValue.Create(_value > 0 ? "Infinity" : "-Infinity");
            }
            return JsonValue.Create(_value);
        }

        public static bool Has(JsonElement _object, string _name)
        {
            JsonElement value;
            return _object.ValueKind == JsonValueKind.Object && _object.TryGetProperty(_name, out value);
        }

        public static ulong ULong(JsonElement _object, string _name)
        {
            JsonElement value;
            if (_object.ValueKind != JsonValueKind.Object || !_object.TryGetProperty(_name, out value) || value.ValueKind != JsonValueKind.Object)
            {
                return 0;
            }
            ulong high = (uint)Int(value, "h");
            ulong low = (uint)Int(value, "l");
            return (high << 32) | low;
        }

        public static double Double(JsonElement _object, string _name)
        {
            JsonElement value;
            if (_object.ValueKind != JsonValueKind.Object || !_object.TryGetProperty(_name, out value))
            {
                return 0;
            }
            return Double(value);
        }

        public static double Double(JsonElement _value)
        {
            if (_value.ValueKind == JsonValueKind.Number)
            {
                return _value.GetDouble();
            }
            if (_value.ValueKind == JsonValueKind.String)
            {
                double parsed;
                if (double.TryParse(_value.GetString(), NumberStyles.Float, CultureInfo.InvariantCulture, out parsed))
                {
                    return parsed;
                }
                switch (_value.GetString())
                {
                    case "NaN": return double.NaN;
                    case "Infinity": return double.PositiveInfinity;
                    case "-Infinity": return double.NegativeInfinity;
                }
            }
            return 0;
        }

        public static int Int(JsonElement _object, string _name)
        {
            JsonElement value;
            if (_object.ValueKind != JsonValueKind.Object || !_object.TryGetProperty(_name, out value))
            {
                return 0;
            }
            return Int(value);
        }

        public static int Int(JsonElement _value)
        {
            long parsed;
            if (_value.ValueKind == JsonValueKind.Number && _value.TryGetInt64(out parsed))
            {
                return (int)parsed;
            }
            if (_value.ValueKind == JsonValueKind.Number)
            {
                return (int)_value.GetDouble();
            }
            return 0;
        }

        public static bool Bool(JsonElement _object, string _name)
        {
            JsonElement value;
            if (_object.ValueKind != JsonValueKind.Object || !_object.TryGetProperty(_name, out value))
            {
                return false;
            }
            return value.ValueKind == JsonValueKind.True;
        }

        public static string String(JsonElement _object, string _name)
        {
            JsonElement value;
            if (_object.ValueKind != JsonValueKind.Object || !_object.TryGetProperty(_name, out value) || value.ValueKind != JsonValueKind.String)
            {
                return null;
            }
            return value.GetString();
        }

        /// <summary>
        /// The array under _name, or an empty one: a list the game left empty may be missing.
        /// </summary>
        public static IEnumerable<JsonElement> Array(JsonElement _object, string _name)
        {
            JsonElement value;
            if (_object.ValueKind == JsonValueKind.Object && _object.TryGetProperty(_name, out value) && value.ValueKind == JsonValueKind.Array)
            {
                return value.EnumerateArray();
            }
            return new JsonElement[0];
        }

        public static int ArrayLength(JsonElement _object, string _name)
        {
            JsonElement value;
            if (_object.ValueKind == JsonValueKind.Object && _object.TryGetProperty(_name, out value) && value.ValueKind == JsonValueKind.Array)
            {
                return value.GetArrayLength();
            }
            return 0;
        }

        public static int UnixNow()
        {
            return (int)DateTimeOffset.UtcNow.ToUnixTimeSeconds();
        }
    }
}
