/*
 * Wraps Json.NET so that parsing and serializing report success as a bool, with the error text in
 * an out parameter, instead of throwing. Both public methods reject empty input first and then run
 * the Json.NET call through TryInvoke, which turns a null result or any exception into false plus
 * a logged message.
 */
using Newtonsoft.Json;
using System;
using System.Runtime.CompilerServices;

namespace Brarovo.Front.Api.EfstaFr.Extension
{
    internal static class ExtensionJson 
    {
        /// <summary>
        /// Only deserialization passes these settings, so unknown JSON members are skipped while
        /// reading; serialization uses Json.NET defaults.
        /// </summary>
        static readonly JsonSerializerSettings _settings = new JsonSerializerSettings
            {MissingMemberHandling = MissingMemberHandling.Ignore};
        internal static bool TryParseJson<T>(this string json, out T result, out string error)
        {
            error = string.Empty;
            result = default(T);
            if (string.IsNullOrWhiteSpace(json))
            {
                error = "Input string is null or empty";
                return false;
            }
            // For the input text null, Json.NET returns null, which TryInvoke treats as a failure:
            // false with the error "Error: Null DeserializeObject".
            return TryInvoke(() => JsonConvert.DeserializeObject<T>(json, _settings), out result, out error);
           }

        internal static bool TrySerializeToJson<T>(this T obj, out string result, out string error)
        {
            error = string.Empty;
            result = null;
            if (obj == null)
            {
                error = "Input object is null";
                return false;
            }
            return TryInvoke(() => JsonConvert.SerializeObject(obj), out result, out error);
        }

        
        /// <summary>
        /// Runs the call and keeps its result only if it is not null. A JsonException gets a "JSON
        /// Error" prefix, and any other exception gets "Error". Either way, result stays default
        /// and the method returns false.
        /// </summary>
        static bool TryInvoke<T>(Func<T> action, out T result, out string error)
        {
            error = string.Empty;
            result = default(T);

            try
            {
                var res = action.Invoke();
                if (res == null)
                {
                    // This throw is caught by the general catch below, so a null result leaves
                    // through the same failure path as any other exception.
                    throw new Exception("Null DeserializeObject");
                }
                result = res;
                return true;
            }
            catch (JsonException jsonException)
            {
                PluginContext.Log.Error("JSON  error: " + jsonException.Message);
                error = "JSON Error: " + jsonException.Message;
            }
            catch (Exception ex)
            {
                PluginContext.Log.Error("General error in : " + ex.Message + ",  stack trace: " + ex.StackTrace);
                error = "Error: " + ex.Message;
            }

            finally
            {
                // The finally block runs on success and on failure, so the result, or its default,
                // is logged every time.
                PluginLog.DebugInfo(PluginContext.Log, "result", result);
            }

            return false;
        }
    }
}
