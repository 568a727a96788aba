using Newtonsoft.Json;

using Brarovo.Front.Api.EfstaFr.Helpers;


namespace Brarovo.Front.Api.EfstaFr.EfstaFrProtocol
{
    /// <summary>
    /// Base for all requests. Location and terminal are captured once in the constructor and have
    /// no public setter.
    /// </summary>
    internal abstract class RequestBase
    {
        /// <summary>
        /// Код торговой точки, для которой отсылаются запросы, производится в (часть) <see cref="LocalStorage.ConfigInfo.TransactionLocation"/> дополнительна информации. 
        /// Server ID для Talrodex One.
        /// </summary>
        [JsonProperty("TL", DefaultValueHandling = DefaultValueHandling.Ignore)]
        public string TransactionLocation { get; private set; }

        /// <summary>
        /// Код терминала в терминалах фронтов, для которых отсылаются запросы, производится в (часть) LocalStorage.ConfigInfo.TransactionTerminal дополнительна информации.
        /// Например: вероятно, конкретное устройство, использующее устройство фискализации/устройство.
        /// Server ID для Talrodex One.
        /// </summary>
        [JsonProperty("TT", DefaultValueHandling = DefaultValueHandling.Ignore)]
        public string TransactionTerminal { get; private set; }

        /// <summary>
        /// Оператор, производящий транзакцию (часто касса).
        /// </summary>
        [JsonProperty("Opr", DefaultValueHandling = DefaultValueHandling.Ignore)]
        public string OperatorId { get; set; }

        /// <summary>
        /// Фио оператора, производящего транзакцию (часто касса).
        /// </summary>
        [JsonProperty("OprN", DefaultValueHandling = DefaultValueHandling.Ignore)]
        public string OperatorName { get; set; }

        /// <summary>
        /// Values are read when the object is constructed. Changing the restaurant settings
        /// afterwards does not affect requests that already exist.
        /// </summary>
        protected RequestBase()
        {
            TransactionLocation = RestaurantHelpers.TransactionLocation;
            TransactionTerminal = RestaurantHelpers.TransactionTerminal;
        }
    }
}
