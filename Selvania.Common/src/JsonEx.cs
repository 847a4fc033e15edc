/*
 * Json.NET path queries with fallbacks: a missing single token yields default(T) or an empty
 * string instead of null, and a multi-token query converts every match to T.
 */
using Newtonsoft.Json.Linq;
using System.Collections.Generic;
using System.Linq;

namespace Selvania.Common
{
    public static class JsonEx
    {
        public static T GetValue<T>(this JToken jToken, string jsonPath)
        {
            var token = jToken.SelectToken(jsonPath);

            if (token == null)
                return default(T);

            // ToObject throws if the token cannot be converted to T; only a missing token is
            // softened.
            return token.ToObject<T>();
        }

        public static List<T> GetValues<T>(this JToken jToken, string jsonPath)
        {
            var token = jToken.SelectTokens(jsonPath);

            if (token == null)
                return new List<T>();

            return token.Select(a => a.ToObject<T>()).ToList();

        }

        public static string GetString(this JToken jToken, string jsonPath)
        {
            var token = jToken.SelectToken(jsonPath);

            if (token == null)
                return string.Empty;

            return token.ToString();
        }
    }
}
