using Newtonsoft.Json.Linq;

namespace RalteLix.Common.Communication
{
    public partial class ApiClient
    {
        /// <summary>
        /// Turns the envelope's Result, as Newtonsoft parsed it (Int64, string, DateTime, JObject,
        /// JArray or null), into T; null gives default(T).
        /// </summary>
        private static object ConvertToKnownType<T>(object result)
        {
            if (result == null)
            {
                return default(T);
            }

            if (result is T known)
            {
                return known;
            }

            return JToken.FromObject(result).ToObject<T>();
        }
    }
}
