// Stand-in for SimpleJSON: JSON.Parse and JSONNode (indexers, Children, AsInt, string value) over Newtonsoft.Json.Linq.
using System.Collections.Generic;
using System.Globalization;
using Newtonsoft.Json.Linq;

namespace SimpleJSON
{
    public static class JSON
    {
        public static JSONNode Parse(string json)
        {
            return JSONNode.Wrap(JToken.Parse(json));
        }
    }

    public class JSONNode
    {
        private readonly JToken _token;

        private JSONNode(JToken token)
        {
            _token = token;
        }

        internal static JSONNode Wrap(JToken token)
        {
            return token == null ? null : new JSONNode(token);
        }

        public JSONNode this[string key]
        {
            get
            {
                var obj = _token as JObject;
                // A missing key or a non-object gives real null here, so chaining a second indexer
                // throws; SimpleJSON's lazy node instead allows chaining and only compares equal
                // to null.
                return obj == null ? null : Wrap(obj[key]);
            }
        }

        public IEnumerable<JSONNode> Children
        {
            get
            {
                if (_token is JObject obj)
                {
                    foreach (var property in obj.Properties())
                    {
                        yield return Wrap(property.Value);
                    }
                }
                else if (_token is JArray array)
                {
                    foreach (var item in array)
                    {
                        yield return Wrap(item);
                    }
                }
            }
        }

        public string Value
        {
            get
            {
                if (_token is JValue value)
                {
                    return value.Value == null ? string.Empty : System.Convert.ToString(value.Value, CultureInfo.InvariantCulture);
                }
                return string.Empty;
            }
        }

        public int AsInt
        {
            get
            {
                double number;
                return double.TryParse(Value, NumberStyles.Float, CultureInfo.InvariantCulture, out number) ? (int)number : 0;
            }
        }

        public static implicit operator string(JSONNode node)
        {
            return node == null ? null : node.Value;
        }
    }
}
