/*
 * Defines the JSON shapes for an audit request and its completion reply. Audit inherits its
 * location and terminal from RequestBase and has no time until UpdateDateTime runs.
 * RootAuditCompletion wraps the reply's sequence number, result and fiscal data.
 */
using System;
using Newtonsoft.Json;
using Brarovo.Front.Api.EfstaFr.Extension;
using Brarovo.Front.Api.EfstaFr.Resources;

namespace Brarovo.Front.Api.EfstaFr.Service.Project.EfstaFrProtocol
{
    internal sealed class Audit : RequestBase
    {
        public int Code { get; set; }

        public string Title { get; set; }

        public string Dsc { get; set; }

        [JsonProperty("D")]
        public string DateTime { get; set; }

        public void UpdateDateTime()
        {
            // Each call replaces the D value with the current local time. The type is written as
            // System.DateTime because the property named DateTime hides the type inside this
            // class.
            DateTime = System.DateTime.Now.ToSortableString();
        }
    }

    public sealed class RootAuditCompletion
    {
        [JsonProperty]
        public AuditCompletion AuditC { get; set; }
    }

    public sealed class AuditCompletion
    {
        /// <summary>
        /// Cycle constant for daily closing of sales registers
        /// </summary>
        [JsonProperty("SQ")]
        public int SequenceNumber { get; set; }

        [JsonProperty]
        public Result Result { get; set; }

        [JsonProperty("Fis")]
        public FiscalData FiscalData { get; set; }
    }
}
