/*
 * Holds a JObject and offers null-checked ways to build it from JSON text, from an existing
 * JObject or from any object. It can also merge another PackedJson into itself and write the
 * result back out as text.
 */
using Newtonsoft.Json.Linq;

namespace UiPath.WebAppDotNetHook
{
    internal class PackedJson
    {
        public JObject Raw;

        public static PackedJson Create(JObject json)
        {
            if (json == null)
            {
                return null;
            }

            return new PackedJson(json);
        }
        
        public static PackedJson FromJson(string json)
        {
            // Both a failed parse and text that parses to null are rejected.
            if (!JsonTools.JsonTo<JObject>(json, out var jobj)
                || jobj == null)
            {
                return null;
            }
            return new PackedJson(jobj);
        }

        public static PackedJson FromObject(object obj)
        {
            return new PackedJson(JObject.FromObject(obj, JsonTools.DefaultSerializer));
        }

        /// <summary>
        /// Changes Raw in place, using Json.NET's default merge rules.
        /// </summary>
        public void Merge(PackedJson other)
        {
            Raw.Merge(other.Raw);
        }

        public string ToJson()
        {
            if (JsonTools.ObjectToJson(Raw, out var str))
            {
                return str;
            }

            return null;
        }

        private PackedJson(JObject json)
        {
            Raw = json;
        }
    }
}
