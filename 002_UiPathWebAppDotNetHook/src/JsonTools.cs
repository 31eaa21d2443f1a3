/*
 * Json.NET helpers that convert between JSON text, JObject and typed objects, with the converting
 * methods sharing one settings object built on the SystemTextJsonToNewtonsoftJson contract
 * resolver. The parse and serialize methods catch exceptions, log them, and report failure through
 * a false or null return instead of throwing.
 */
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using Newtonsoft.Json.Serialization;
using System;
using WebAppDotNetHook.SystemTextJsonCompatibility;

namespace UiPath.WebAppDotNetHook
{
    internal static class JsonTools
    {
        private static readonly JsonSerializerSettings SystemTextJsonToNewtonsoftJsonSettings =
            new JsonSerializerSettings { ContractResolver = SystemTextJsonToNewtonsoftJson.Instance };

        /// <summary>
        /// Serializer form of the same settings, used by the JObject-based calls and by
        /// PackedJson.FromObject.
        /// </summary>
        public static readonly JsonSerializer DefaultSerializer =
            JsonSerializer.Create(SystemTextJsonToNewtonsoftJsonSettings);

        public static bool JsonTo<T>(string json, out T obj) where T : class
        {
            // Null input is not an error: it returns true with a null obj, and so does the text
            // "null", so callers must check obj as well as the result.
            obj = null;

            if (json == null)
            {
                return true;
            }

            try
            {
                obj = JsonConvert.DeserializeObject<T>(json, SystemTextJsonToNewtonsoftJsonSettings);
            }
            catch (Exception e)
            {
                WebAppLogger.Error($"JsonTo exception. {e}");
                return false;
            }

            return true;
        }

        /// <summary>
        /// Returns null, after logging, when conversion throws.
        /// </summary>
        public static JObject JObjectFrom<T>(T obj) where T : class
        {
            try
            {
                return JObject.FromObject(obj, DefaultSerializer);
            }
            catch (Exception e)
            {
                WebAppLogger.Error($"JsonTo exception. {e}");
                return null;
            }
        }

        public static bool JObjectTo<T>(JObject jsonObj, out T obj) where T : class
        {
            obj = null;

            // Same null rule as JsonTo: a null JObject yields true and a null obj.
            if (jsonObj == null)
            {
                return true;
            }
            
            try
            {
                obj = jsonObj.ToObject<T>(DefaultSerializer);
            }
            catch (Exception e)
            {
                WebAppLogger.Error($"JObjectTo exception. {e}");
                return false;
            }

            return true;
        }

        /// <summary>
        /// Merges in place into the first object; an exception is swallowed without logging and
        /// reported as false.
        /// </summary>
        public static bool Merge(JObject into, JObject from)
        {
            try
            {
                into.Merge(from);
            }
            catch (Exception)
            {
                return false;
            }

            return true;
        }

        /// <summary>
        /// Serializes other first, and a null from that step is reported as false.
        /// </summary>
        public static bool Merge<T>(JObject into, T other) where T : class
        {
            try
            {
                var toMerge = JObjectFrom(other);
                if (toMerge == null)
                {
                    return false;
                }
                
                into.Merge(toMerge);
            }
            catch (Exception e)
            {
                WebAppLogger.Error($"JObject.Merge exception. {e}");
                return false;
            }

            return true;
        }

        public static bool ObjectToJson(object obj, out string json)
        {
            // A null object is written as an empty string, not as the text "null".
            json = "";

            if (obj == null)
            {
                return true;
            }

            try
            {
                json = JsonConvert.SerializeObject(obj, SystemTextJsonToNewtonsoftJsonSettings);
            }
            catch (Exception e)
            {
                WebAppLogger.Error($"ObjectToJson exception. {e}");
                return false;
            }

            return true;
        }
    }
}
