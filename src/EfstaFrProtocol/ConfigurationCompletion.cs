using Newtonsoft.Json;


namespace Brarovo.Front.Api.EfstaFr.EfstaFrProtocol
{
    /// <summary>
    /// Ответ на конфигурационный запрос.
    /// </summary>
    public sealed class ConfigurationCompletion
    {
        /// <summary>
        /// Закрыт ли счет с типом обработки "не требует обработки" в Talrodex One, заполняется согласно дополнительной информации.
        /// </summary>
        [JsonProperty("RN_TT")]
        public bool RN_TT { get; set; }

        /// <summary>
        /// Результат конфигурационного запроса.
        /// </summary>
        [JsonProperty]
        public Result Result { get; set; }
    }
}
