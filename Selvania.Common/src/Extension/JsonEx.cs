using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using System;
using System.Collections.Generic;
using System.Linq;

namespace Selvania.Common.Extension{
    public static class JsonEx {
        /// <summary>
        /// A missing path or a JSON null gives default(T). A value that can't convert to T throws.
        /// </summary>
        public static T GetValue<T>(this JToken jToken, string jsonPath) {
            var result = jToken.SelectToken(jsonPath);
            if (result == null || result.Type == JTokenType.Null) return default(T);
            return result.ToObject<T>();
        }
        public static List<T> GetValues<T>(this JToken jToken, string jsonPath) {
            var results = jToken.SelectTokens(jsonPath);
            if (results == null) return new List<T>();
            // Null matches are dropped, so the list can be shorter than the number of matches.
            return results.Where(a => a != null && a.Type != JTokenType.Null).Select(a=>a.ToObject<T>()).ToList();
        }
        public static string GetString(this JToken jToken, string jsonPath) {
            var result = jToken.SelectToken(jsonPath);
            // A missing path or null gives an empty string. Objects and arrays come back as JSON
            // text.
            if (result == null || result.Type == JTokenType.Null) return string.Empty;
            return result.ToString();
        }
        /// <summary>
        /// Only a missing path or a null falls back to defaultValue. A non-boolean value throws.
        /// </summary>
        public static bool GetBool(this JToken jToken, string jsonPath, bool defaultValue = false) {
            var result = jToken.SelectToken(jsonPath);
            if (result == null || result.Type == JTokenType.Null) return defaultValue;
            return result.ToObject<bool>();
        }
        /// <summary>
        /// Escapes text for use inside a JSON string literal, without the quotes, so that it can
        /// fill a "{Key}" placeholder in a template's JSON text. Null stays null.
        /// </summary>
        internal static string EscapeJson(string value) {
            if (value == null) return null;
            var quoted = JsonConvert.ToString(value);
            return quoted.Substring(1, quoted.Length - 2);
        }
        /// <summary>
        /// A copy of a placeholder map with every value escaped by EscapeJson.
        /// </summary>
        internal static Dictionary<string, string> EscapeJson(Dictionary<string, string> map) {
            return map.ToDictionary(p => p.Key, p => EscapeJson(p.Value));
        }
    }
}
