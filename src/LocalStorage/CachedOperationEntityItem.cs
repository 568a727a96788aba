using Newtonsoft.Json;
using System.ComponentModel.DataAnnotations;
using Brarovo.Front.Api.EfstaFr.Enums;
using System;
using System.ComponentModel.DataAnnotations.Schema;
using Brarovo.Front.Api.EfstaFr.Service.Project.Helpers;

namespace Brarovo.Front.Api.EfstaFr.LocalStorage
{
    /// <summary>
    /// A queued operation row. Id is set by the database, and Index is a separate value that the
    /// two-argument constructor leaves at zero.
    /// </summary>
    [Table("CachedOperations")]
    internal sealed class CachedOperationEntityItem
    {
        [Key]
        public int Id { get; set; }

        [JsonProperty("Index")]
        public int Index { get; set; }

        [JsonProperty("OperationType")]
        public CachedOperationType OperationType { get; set; }

        [JsonProperty("OperationData")]
        public string OperationData { get; set; }

        public CachedOperationEntityItem() { }
        /// <summary>
        /// Index is not set here, so callers that rely on ordering must assign it before saving.
        /// </summary>
        public CachedOperationEntityItem(CachedOperationType operationType, string operationData)
        {
            OperationType = operationType;
            OperationData = operationData;
        }
    }
}
