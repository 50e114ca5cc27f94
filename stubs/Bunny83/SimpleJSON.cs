// Stand-in for Bunny83's SimpleJSON (no registry serves it): not its code; it hands on to Newtonsoft.Json's JToken.
using Newtonsoft.Json.Linq;

namespace Bunny83.SimpleJSON
{
    public class JSONNode
    {
        readonly JToken token;
        internal JSONNode(JToken token) { this.token = token; }

        public JSONNode this[string key] => new JSONNode(token?[key]);
        public JSONNode this[int index] => new JSONNode(token is JArray array && index >= 0 && index < array.Count ? array[index] : null);
        public string Value => token == null || token.Type == JTokenType.Null ? "" : token.Type == JTokenType.String ? (string)token : token.ToString();
        /// <summary>
        /// A non-array gives an empty array here; SimpleJSON's AsArray gives null.
        /// </summary>
        public JSONArray AsArray => new JSONArray(token as JArray);
    }

    public class JSONArray : JSONNode
    {
        readonly JArray array;
        internal JSONArray(JArray array) : base(array) { this.array = array; }
        public int Count => array?.Count ?? 0;
    }

    public static class JSON
    {
        public static JSONNode Parse(string json) => new JSONNode(JToken.Parse(json));
    }
}
