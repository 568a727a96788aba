/*
 * Persists one queued operation as a row of the CachedOperations table. The same properties carry
 * Entity Framework table mapping, LINQ to SQL column mapping and Newtonsoft JSON names. The
 * operation kind is stored as an integer and its payload as text.
 */
using Newtonsoft.Json;
using System.ComponentModel.DataAnnotations;
using Brarovo.Front.Api.EfstaFr.Enums;
using System;
using System.ComponentModel.DataAnnotations.Schema;
using Brarovo.Front.Api.EfstaFr.Service.Project.Helpers;

namespace Brarovo.Front.Api.EfstaFr.LocalStorage
{
    [Table("CachedOperations")]
    [System.Data.Linq.Mapping.Table(Name = "CachedOperations")]
    internal sealed class CachedOperationEntityItem
    {
        /// <summary>
        /// Assigned by the database on insert, so it is 0 on a new item until it has been saved.
        /// </summary>
        [Key]
        [System.Data.Linq.Mapping.Column(IsPrimaryKey = true, IsDbGenerated = true)]
        public int Id { get; set; }

        [JsonProperty("Index")]
        [System.Data.Linq.Mapping.Column]
        public int Index { get; set; }

        [JsonProperty("OperationType")]
        [System.Data.Linq.Mapping.Column]
        public CachedOperationType OperationType { get; set; }

        [JsonProperty("OperationData")]
        [System.Data.Linq.Mapping.Column]
        public string OperationData { get; set; }

        public CachedOperationEntityItem() { }
        /// <summary>
        /// Only kind and payload are set here; Index keeps 0 unless assigned afterwards.
        /// </summary>
        public CachedOperationEntityItem(CachedOperationType operationType, string operationData)
        {
            OperationType = operationType;
            OperationData = operationData;
        }
    }
}
