using System;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

namespace Brarovo.Front.Api.EfstaFr.Helpers
{
    public static class JsonHelper
    {
        /// <summary>
        /// Сериализация объекта.
        /// </summary>
        /// <typeparam name="T">Тип объекта, который должен быть сериализован.</typeparam>
        /// <param name="contract">Объект, который должен быть сериализован.</param>
        /// <param name="logJson">Флаг, указывающий на то, что необходимо логировать результат сериализации.</param>
        /// <returns>Результат сериализации.</returns>
        public static string SerializeToJson<T>(T contract, bool logJson = true)
        {
            string resultStr;
            try
            {
                // Indented output makes the logged JSON readable, at the cost of a larger string.
                resultStr = JsonConvert.SerializeObject(contract, Formatting.Indented);
            }
            catch (Exception ex)
            {
                // The error is logged here and then rethrown unchanged, so callers still need
                // their own handling.
                Log.Error("Couldn't to serialize data.", ex);
                throw;
            }

            if (logJson) Log.Info($"JsonHelper.SerializeToJson:{Environment.NewLine}{resultStr}");

            return resultStr;
        }

        /// <summary>
        /// Десериализация объекта.
        /// </summary>
        /// <typeparam name="T">Тип объекта, который должен быть десериализован.</typeparam>
        /// <param name="json">Строка в формате JSON, которая должна быть десериализована.</param>
        /// <param name="logJson">Флаг, указывающий на то, что необходимо логировать результат десериализации.</param>
        /// <returns>Результат десериализации.</returns>
        public static T DeserializeFromJson<T>(string json, bool logJson = true)
        {
            // Runs outside the try, so malformed JSON throws from JToken.Parse before the
            // "Couldn't to deserialize" log. A null json also fails here when logging is on.
            if (logJson) Log.Info($"JsonHelper.DeserializeFromJson:{Environment.NewLine}{JToken.Parse(json).ToString(Formatting.Indented)}");

            try
            {
                return JsonConvert.DeserializeObject<T>(json);
            }
            catch (Exception ex)
            {
                Log.Error("Couldn't to deserialize data.", ex);
                throw;
            }
        }
    }
}
