/*
 * Terminal identity under Trm in a Configuration request, written with the TT and SW keys. Each
 * key is left out of the JSON when it is null.
 */
using Newtonsoft.Json;

namespace Brarovo.Front.Api.EfstaFr.Service.Project.EfstaFrProtocol
{
    public sealed class Terminal
    {
        /// <summary>
        /// Transaction Terminal
        /// </summary>
        [JsonProperty("TT", DefaultValueHandling = DefaultValueHandling.Ignore)]
        public string TransactionTerminal { get; set; }

        [JsonProperty("SW", DefaultValueHandling = DefaultValueHandling.Ignore)]
        public string SoftwareAndVersion { get; set; }

    }
}
