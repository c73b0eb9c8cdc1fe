// Stand-in for the MiniJSON copy in the Facebook SDK for Unity (Facebook.MiniJSON.Json), handing on to Newtonsoft.Json.
using System.Collections.Generic;
using System.Linq;
using Newtonsoft.Json.Linq;

namespace Facebook.MiniJSON
{
    public static class Json
    {
        // Objects come back as Dictionary<string, object>, arrays as List<object>, numbers as long or double; bad text gives null.
        public static object Deserialize(string json)
        {
            try { return json == null ? null : Plain(JToken.Parse(json)); }
            catch (Newtonsoft.Json.JsonException) { return null; }
        }

        static object Plain(JToken token)
        {
            switch (token.Type)
            {
                case JTokenType.Object: return ((JObject)token).Properties().ToDictionary(p => p.Name, p => Plain(p.Value));
                case JTokenType.Array: return token.Select(Plain).ToList();
                case JTokenType.Integer: return (long)token;
                case JTokenType.Float: return (double)token;
                case JTokenType.Null: return null;
                case JTokenType.Boolean: return (bool)token;
                default: return (string)token;
            }
        }
    }
}
