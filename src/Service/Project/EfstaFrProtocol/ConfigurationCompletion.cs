/*
 * Reply to a configuration request, read from JSON: a RN_TT flag and the Result block.
 */
using Newtonsoft.Json;

namespace Brarovo.Front.Api.EfstaFr.Service.Project.EfstaFrProtocol
{
    public sealed class ConfigurationCompletion
    {
        [JsonProperty("RN_TT")]
        public bool RN_TT { get; set; }

        [JsonProperty]
        public Result Result { get; set; }
    }
}
