// Helper of the MiniJSON stand-ins (Facebook.MiniJSON, UnityEngine.Purchasing.MiniJson): JSON text to Dictionary<string, object>/List<object> trees via Newtonsoft.Json.
using System.Collections.Generic;
using System.IO;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

internal static class JsonObjects
{
    // Objects become Dictionary<string, object>, arrays List<object>, numbers long or double; bad or empty text gives null.
    public static object Parse(string json)
    {
        if (string.IsNullOrEmpty(json))
        {
            return null;
        }
        try
        {
            return ToObject(JToken.ReadFrom(new JsonTextReader(new StringReader(json)) { DateParseHandling = DateParseHandling.None }));
        }
        catch (JsonException)
        {
            return null;
        }
    }

    static object ToObject(JToken token)
    {
        switch (token.Type)
        {
            case JTokenType.Object:
                var dict = new Dictionary<string, object>();
                foreach (JProperty property in ((JObject)token).Properties())
                {
                    dict[property.Name] = ToObject(property.Value);
                }
                return dict;
            case JTokenType.Array:
                var list = new List<object>();
                foreach (JToken item in (JArray)token)
                {
                    list.Add(ToObject(item));
                }
                return list;
            case JTokenType.Integer:
                return token.Value<long>();
            case JTokenType.Float:
                return token.Value<double>();
            case JTokenType.Boolean:
                return token.Value<bool>();
            case JTokenType.Null:
            case JTokenType.Undefined:
                return null;
            default:
                return token.ToString();
        }
    }
}
