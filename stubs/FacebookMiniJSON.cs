// Stand-in for the Facebook SDK's Facebook.MiniJSON.Json: JSON text to dictionaries and lists, handed on to Newtonsoft.Json.
namespace Facebook.MiniJSON
{
    public static class Json
    {
        public static object Deserialize(string json)
        {
            return JsonObjects.Parse(json);
        }
    }
}
