/*
 * Thin static entry point that forwards JSON text to JSONNode.Parse.
 */
using SimpleJSON;

namespace SimpleJSON
{
    public static class JSON
    {
        public static JSONNode Parse(string aJSON)
        {
            return JSONNode.Parse(aJSON);
        }
    }

}
