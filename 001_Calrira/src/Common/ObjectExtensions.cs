/*
 * Renders any object as indented Newtonsoft JSON for logging; a null object yields the text null.
 */
using Newtonsoft.Json;

namespace Calrira.Common
{
    internal static class ObjectExtensions
    {
        public static string ToDebugMessage(this object obj)
        {
            var serializeObject = Newtonsoft.Json.JsonConvert.SerializeObject(obj,Formatting.Indented);
            return serializeObject;
        }
    }
}
