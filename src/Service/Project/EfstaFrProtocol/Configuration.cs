using Newtonsoft.Json;

namespace Brarovo.Front.Api.EfstaFr.Service.Project.EfstaFrProtocol
{
    /// <summary>
    /// Configuration payload grouping company, store and terminal identification under their short
    /// JSON keys.
    /// </summary>
    public sealed class Configuration
    {
        /// <summary>
        /// Information fields for posting general information on the line  Accounting Close and Company Info
        /// </summary>
        [JsonProperty("Cmp")]
        public Company Company { get; set; }

        /// <summary>
        /// Information fields for posting the additional information line  header location or till
        /// </summary>
        [JsonProperty("Loc")]
        public Location Store { get; set; }

        /// <summary>
        /// Information fields to be recorded in the helpline  additional information Station
        /// </summary>
        [JsonProperty("Trm")]
        public Terminal Terminal { get; set; }

    }
}
