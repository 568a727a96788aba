/*
 * Holds the company identity sent under Cmp in a Configuration request. With
 * DefaultValueHandling.Ignore, a null property is left out of the JSON instead of being written as
 * null.
 */
using Newtonsoft.Json;

namespace Brarovo.Front.Api.EfstaFr.Service.Project.EfstaFrProtocol
{
    public sealed class Company
    {
        [JsonProperty("Nam", DefaultValueHandling = DefaultValueHandling.Ignore)]
        public string Name { get; set; }

        [JsonProperty("Ctry", DefaultValueHandling = DefaultValueHandling.Ignore)]
        public string Country { get; set; }

        [JsonProperty("TaxId", DefaultValueHandling = DefaultValueHandling.Ignore)]
        public string TaxId { get; set; }

        [JsonProperty("FR_NAF", DefaultValueHandling = DefaultValueHandling.Ignore)]
        public string CodeNaf { get; set; }
    }
}
