/*
 * Describes the store under Loc in a Configuration request. Every property uses
 * DefaultValueHandling.Ignore, so unset fields are dropped from the JSON. The TL key matches the
 * key RequestBase writes for TransactionLocation.
 */
using Newtonsoft.Json;

namespace Brarovo.Front.Api.EfstaFr.Service.Project.EfstaFrProtocol
{
    public sealed class Location
    {
        /// <summary>
        /// Transaction Location
        /// </summary>
        [JsonProperty("TL", DefaultValueHandling = DefaultValueHandling.Ignore)]
        public string TransactionLocation { get; set; }

        [JsonProperty("Adr", DefaultValueHandling = DefaultValueHandling.Ignore)]
        public string Address { get; set; }

        [JsonProperty("Zip", DefaultValueHandling = DefaultValueHandling.Ignore)]
        public string Postcode { get; set; }

        [JsonProperty("City", DefaultValueHandling = DefaultValueHandling.Ignore)]
        public string City { get; set; }

        [JsonProperty("FR_SIR", DefaultValueHandling = DefaultValueHandling.Ignore)]
        public string NumberSiret { get; set; }
    }
}
