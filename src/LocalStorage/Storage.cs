/*
 * Persists payment transactions keyed by order id and a queue of cached Audit and Configuration
 * operations stored as JSON. Each public method creates a fresh PluginDbContext, disposes it
 * before returning, and runs under one static lock shared by all instances, so calls from
 * different threads never overlap. The queue is meant to be drained in this order: check
 * ContainsCachedOperations, read TryGetFirstCachedOperation, process it, then
 * RemoveCachedOperation with its Index.
 */
using System;
using System.Linq;
using Newtonsoft.Json;
using Brarovo.Front.Api.EfstaFr.LocalStorage.Old;
using Brarovo.Front.Api.EfstaFr.Enums;
using Brarovo.Front.Api.EfstaFr.Extension;
using Brarovo.Front.Api.EfstaFr.Service.Project.EfstaFrProtocol;
using Brarovo.Front.Api.EfstaFr.Interfaces;

namespace Brarovo.Front.Api.EfstaFr.LocalStorage
{
    internal sealed class Storage : IStorage
    {
        private static readonly ILog _log = PluginContext.Log;
        /// <summary>
        /// Static, so the lock also serializes separate Storage instances.
        /// </summary>
        private static readonly object _lock = new object();

        public void CreatePaymentTransaction(PaymentTransactionEntityItem paymentTransactionEntityItem)
        {
            lock (_lock)
            {
                using (var pluginDbContext = new PluginDbContext())
                {
                    pluginDbContext.PaymentTransactions.Add(paymentTransactionEntityItem);
                    pluginDbContext.SaveChanges();
                }
            }
        }

        public PaymentTransactionEntityItem TryGetPaymentTransaction(Guid orderId)
        {
            lock (_lock)
            {
                using (var pluginDbContext = new PluginDbContext())
                {
                    // Returns null when the order has no transaction. The context is disposed
                    // before the caller gets the entity.
                    return pluginDbContext.PaymentTransactions.FirstOrDefault(item => item.OrderId == orderId);
                }
            }
        }

        public void RemovePaymentTransaction(Guid orderId)
        {
            lock (_lock)
            {
                using (var pluginDbContext = new PluginDbContext())
                {
                    var paymentTransactionEntityItem = pluginDbContext.PaymentTransactions.FirstOrDefault(item => item.OrderId == orderId);

                    // A missing transaction is a no-op, so removing twice is harmless.
                    if (paymentTransactionEntityItem != null)
                    {
                        pluginDbContext.PaymentTransactions.Remove(paymentTransactionEntityItem);
                        pluginDbContext.SaveChanges();
                    }
                }
            }
        }

        public void CacheOperation<T>(T operation) where T : class
        {
            lock (_lock)
            {
                using (var pluginDbContext = new PluginDbContext())
                {
                    // Types must match exactly: a subclass of Audit or Configuration also throws,
                    // and nothing is stored.
                    if (typeof(T) == typeof(Audit))
                    {
                        CacheOperation(operation, pluginDbContext, CachedOperationType.Audit);
                    }
                    else if (typeof(T) == typeof(Configuration))
                    {
                        CacheOperation(operation, pluginDbContext, CachedOperationType.Configuration);
                    }
                    else
                    {
                        throw new NotSupportedException($"Type {typeof(T)} is not supported.");
                    }
                }
            }
        }
        private void CacheOperation<T>(T operation, PluginDbContext pluginDbContext, CachedOperationType operationType) where T : class
        {
            // The caller already holds this lock. Monitor is reentrant, so the same thread takes
            // it again without blocking.
            lock (_lock)
            {
                // A failed serialization is ignored, so the queued row is stored with null
                // operation data rather than the call failing.
                operation.TrySerializeToJson(out string operationData, out string _);
                var item = new CachedOperationEntityItem(operationType, operationData);

                pluginDbContext.CacheOperation.Add(item);
                pluginDbContext.SaveChanges();
            }
        }

        public bool ContainsCachedOperations()
        {
            lock (_lock)
            {
                using (var pluginDbContext = new PluginDbContext())
                {
                    return pluginDbContext.CacheOperation.Any();
                }
            }
        }

        public CachedOperationEntityItem TryGetFirstCachedOperation()
        {
            lock (_lock)
            {
                using (var pluginDbContext = new PluginDbContext())
                {
                    // Lowest Index first: with rows at indexes 3 and 7, row 3 comes back. An empty
                    // queue gives null.
                    return pluginDbContext.CacheOperation.OrderBy(item => item.Index).FirstOrDefault();
                }
            }
        }

        public void RemoveCachedOperation(int index)
        {
            lock (_lock)
            {
                using (var pluginDbContext = new PluginDbContext())
                {
                    var cachedOperationItem = pluginDbContext.CacheOperation.FirstOrDefault(item => item.Index == index);
                    // An index that is no longer present is a no-op.
                    if (cachedOperationItem != null)
                    {
                        pluginDbContext.CacheOperation.Remove(cachedOperationItem);
                        pluginDbContext.SaveChanges();
                    }
                }
            }
        }
    }
}
