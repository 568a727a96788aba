/*
 * Result block shared by the completion replies. RC maps to ResultCode, ErrorCode and UserMessage
 * keep their own names, and the JSON Warning list is read into DebugMessage.
 */
using Newtonsoft.Json;
using System.Collections.Generic;

namespace Brarovo.Front.Api.EfstaFr.Service.Project.EfstaFrProtocol
{
    public sealed class Result
    {
        /// <summary>
        /// Result code
        /// </summary>
        [JsonProperty("RC")]
        public ResultCode ResultCode { get; set; }

        [JsonProperty]
        public string ErrorCode { get; set; }

        [JsonProperty]
        public string UserMessage { get; set; }

        [JsonProperty("Warning")]
        public List<string> DebugMessage { get; set; }
    }
}
