using Brarovo.Front.Api.EfstaFr.LocalStorage;

namespace Brarovo.Front.Api.EfstaFr.Enums
{
    /// <summary>
    /// Тип кэшированной операции, записывается в <see cref="CachedOperationEntityItem.OperationType"/>
    /// </summary>
    public enum CachedOperationType
    {
        /// <summary>
        /// Stored in the cached item, so renaming or reordering members changes how earlier cached
        /// rows are read.
        /// </summary>
        Audit,
        Configuration
    }
}
