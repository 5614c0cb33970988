// Stand-in for SimpleJSON's JSONNode over Newtonsoft's JToken: Parse, the string indexer, foreach
// over the children (array items or object values) and ToString as compact JSON.
using System.Collections;
using System.Collections.Generic;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

namespace SimpleJSON
{
    public class JSONNode : IEnumerable
    {
        readonly JToken token;
        JSONNode(JToken token) { this.token = token; }

        public static JSONNode Parse(string json) { return new JSONNode(JToken.Parse(json)); }

        public JSONNode this[string key]
        {
            get { return new JSONNode((token as JObject)?[key] ?? JValue.CreateNull()); }
        }

        public IEnumerator GetEnumerator()
        {
            var items = new List<JSONNode>();
            if (token is JObject o) foreach (var p in o.Properties()) items.Add(new JSONNode(p.Value));
            else if (token is JArray a) foreach (var t in a) items.Add(new JSONNode(t));
            return items.GetEnumerator();
        }

        public override string ToString() { return token.ToString(Formatting.None); }
    }
}
