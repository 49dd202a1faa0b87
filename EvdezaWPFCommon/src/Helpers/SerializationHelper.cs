/*
 * Wraps Json.NET serialization in try-style methods that report failure through a bool and
 * convenience methods that fall back to defaults.
 */
using Newtonsoft.Json;

namespace Evdeza.WPF.Common.Helpers
{
    public static class SerializationHelper
    {
        public static string SerializeJson<T>(T pObject)
        {
            // On failure this returns an empty string rather than null, so callers cannot tell a
            // failed serialization from empty output without TrySerializeJson.
            return TrySerializeJson(pObject, out string json) ? json : string.Empty;
        }

        public static bool TrySerializeJson<T>(T pObject, out string pJson)
        {
            try
            {
                pJson = JsonConvert.SerializeObject(pObject);
                return true;
            }
            catch
            {
                // Any exception from Json.NET is caught and reported as false with a null output.
                pJson = null;
                return false;
            }
        }

        public static T DeserializeJson<T>(string pJson)
        {
            // A failed or empty input yields default(T), for example null for classes and 0 for
            // int.
            return TryDeserializeJson(pJson, out T result) ? result : default;
        }

        public static bool TryDeserializeJson<T>(string pJson, out T pObject)
        {
            try
            {
                // Null or empty text returns false without calling Json.NET; malformed JSON
                // reaches the catch and ends the same way.
                if (!string.IsNullOrEmpty(pJson))
                {
                    pObject = JsonConvert.DeserializeObject<T>(pJson);
                    return true;
                }
            }
            catch
            {
                // ignore
            }

            pObject = default;
            return false;
        }
    }
}
