/*
 * One payment line in a receipt's PayA list. The "_" key defaults to Pay, and description and
 * amount are strings that are left out of the JSON when null.
 */
using Newtonsoft.Json;
using Brarovo.Front.Api.Data.Common;
using Brarovo.Front.Api.EfstaFr.Extension;

namespace Brarovo.Front.Api.EfstaFr.Service.Project.EfstaFrProtocol
{
    public sealed class Payment
    {
        [JsonProperty("_")]
        public string TypeName { get; set; } = "Pay";

        [JsonProperty("Dsc", DefaultValueHandling = DefaultValueHandling.Ignore)]
        public string Description { get; set; }

        [JsonProperty("Amt", DefaultValueHandling = DefaultValueHandling.Ignore)]
        public string Amount { get; set; }
    }
}
