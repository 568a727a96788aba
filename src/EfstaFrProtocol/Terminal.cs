using Newtonsoft.Json;

namespace Brarovo.Front.Api.EfstaFr.EfstaFrProtocol
{
    /// <summary>
    /// Информация о кассовой станции.
    /// </summary>
    public sealed class Terminal
    {
        /// <summary>
        /// Код терминала в терминалах фронтов, для которых отсылаются запросы, производится в (часть) <see cref="LocalStorage.ConfigInfo.TransactionTerminal"/> дополнительна информации.
        /// Например: вероятно, конкретное устройство, использующее устройство фискализации/устройство.
        /// Server ID для Talrodex One.
        /// </summary>
        [JsonProperty("TT", DefaultValueHandling = DefaultValueHandling.Ignore)]
        public string TransactionTerminal { get; set; }

        /// <summary>
        /// Строка в произвольной форме с информацией о производителе и версии используемого программного обеспечения, например: "My Breakfast Bar Station v. 1.1.0".
        /// </summary>
        [JsonProperty("SW", DefaultValueHandling = DefaultValueHandling.Ignore)]
        public string SoftwareAndVersion { get; set; }
    }
}
