/*
 * LINQ to SQL context over a SQL Server Compact connection that stores payment transactions keyed
 * by order id and a queue of cached operations. Each public method runs through
 * ExecuteDatabaseOperation, which logs any exception and rethrows it. Every insert or delete is
 * submitted at once in its own SubmitChanges call. Cached operations are consumed in Index order:
 * check whether any exist, read the first, then remove it by its index.
 */
using System;
using System.Data.Linq;
using System.Data.Linq.Mapping;
using System.Data.SqlServerCe;
using System.Linq;
using Brarovo.Front.Api.EfstaFr.Helpers;

namespace Brarovo.Front.Api.EfstaFr.LocalStorage
{
  internal sealed class StorageDataContext : DataContext
  {
    private Table<PaymentTransactionEntityItem> PaymentTransactions => GetTable<PaymentTransactionEntityItem>();
    private Table<CachedOperationEntityItem> CachedOperations => GetTable<CachedOperationEntityItem>();

    public StorageDataContext(SqlCeConnection connection)
      : base(connection)
    {
    }

    public void CreatePaymentTransaction(Guid orderId, string transactionInfo, string documentJson) =>
      ExecuteDatabaseOperation(() =>
      {
        var paymentTransaction = new PaymentTransactionEntityItem(orderId, transactionInfo, documentJson);
        PaymentTransactions.InsertOnSubmit(paymentTransaction);
        SubmitChanges();
      });

    /// <summary>
    /// SingleOrDefault throws if more than one row shares the order id, and returns null when none
    /// does.
    /// </summary>
    public PaymentTransactionEntityItem TryGetPaymentTransaction(Guid orderId) =>
      ExecuteDatabaseOperation(() => PaymentTransactions.SingleOrDefault(item => item.OrderId == orderId));

    public void RemovePaymentTransaction(Guid orderId) =>
      ExecuteDatabaseOperation(() =>
      {
        var paymentTransaction = PaymentTransactions.SingleOrDefault(item => item.OrderId == orderId);
        // A missing row is not an error; nothing is submitted.
        if (paymentTransaction == null) return;
        PaymentTransactions.DeleteOnSubmit(paymentTransaction);
        SubmitChanges();
      });

    public void CacheOperation(CachedOperationType operationType, string operation) =>
      ExecuteDatabaseOperation(() =>
      {
        var cachedOperation = new CachedOperationEntityItem(operationType, operation);
        CachedOperations.InsertOnSubmit(cachedOperation);
        SubmitChanges();
      });

    public bool ContainsCachedOperations() =>
      ExecuteDatabaseOperation(() => CachedOperations.Any());

    /// <summary>
    /// Returns the row with the lowest Index, or null when the queue is empty.
    /// </summary>
    public CachedOperationEntityItem TryGetFirstCachedOperation() =>
      ExecuteDatabaseOperation(() => CachedOperations.OrderBy(item => item.Index).FirstOrDefault());

    public void RemoveCachedOperation(int index) =>
      ExecuteDatabaseOperation(() =>
      {
        // Removing an index that no longer exists does nothing.
        var cachedOperation = CachedOperations.FirstOrDefault(item => item.Index == index);
        if (cachedOperation == null) return;
        CachedOperations.DeleteOnSubmit(cachedOperation);
        SubmitChanges();
      });

    private static T ExecuteDatabaseOperation<T>(Func<T> func)
    {
      try
      {
        return func();
      }
      catch (Exception e)
      {
        Helpers.Log.Error("Database operation failed.", e);
        // A bare throw keeps the original stack trace for callers.
        throw;
      }
    }

    private static void ExecuteDatabaseOperation(Action action)
    {
      try
      {
        action();
      }
      catch (Exception e)
      {
        Helpers.Log.Error("Database operation failed.", e);
        throw;
      }
    }
  }
}
