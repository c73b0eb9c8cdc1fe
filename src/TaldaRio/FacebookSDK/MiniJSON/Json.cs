namespace TaldaRio.FacebookSDK.MiniJSON
{
    /// <summary>
    /// The game's copy of the Facebook SDK's MiniJSON: JSON text to and from plain objects
    /// (Dictionary&lt;string, object&gt;, List&lt;object&gt;, long, double, string, bool, null).
    /// </summary>
    public static class Json
    {
        /// <summary>
        /// Null for text that is not JSON.
        /// </summary>
        public static object Deserialize(string json)
        {
            return Facebook.MiniJSON.Json.Deserialize(json);
        }

        public static string Serialize(object obj)
        {
            return Newtonsoft.Json.JsonConvert.SerializeObject(obj);
        }
    }
}
