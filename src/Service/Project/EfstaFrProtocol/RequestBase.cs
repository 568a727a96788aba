/*
 * Base for requests that carry the store's location and terminal. The constructor copies both from
 * RestaurantHelpers, so each request keeps the values current when it was built.
 */
using Newtonsoft.Json;
using Brarovo.Front.Api.EfstaFr.Service.Project.Helpers;

namespace Brarovo.Front.Api.EfstaFr.Service.Project.EfstaFrProtocol
{
    internal abstract class RequestBase
    {
        [JsonProperty("TL", DefaultValueHandling = DefaultValueHandling.Ignore)]
        public string TransactionLocation { get; private set; }

        [JsonProperty("TT", DefaultValueHandling = DefaultValueHandling.Ignore)]
        public string TransactionTerminal { get; private set; }

        [JsonProperty("Opr", DefaultValueHandling = DefaultValueHandling.Ignore)]
        public string OperatorId { get; set; }

        [JsonProperty("OprN", DefaultValueHandling = DefaultValueHandling.Ignore)]
        public string OperatorName { get; set; }

        /// <summary>
        /// The setters for TL and TT are private, so neither subclasses nor callers can change them
        /// after construction. The operator fields stay settable.
        /// </summary>
        protected RequestBase()
        {
            TransactionLocation = RestaurantHelpers.TransactionLocation;
            TransactionTerminal = RestaurantHelpers.TransactionTerminal;
        }
    }
}
