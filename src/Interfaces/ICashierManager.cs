using System;
using Brarovo.Front.Api.EfstaFr.LocalStorage;

namespace Brarovo.Front.Api.EfstaFr.Interfaces
{
    /// <summary>
    /// Reads and writes payment transaction data kept in the local database, keyed by the order
    /// identifier.
    /// </summary>
    internal interface ICashierManager
    {
        /// <summary>
        /// Получить информацию о транзакции по ID чека из локальной БД
        /// </summary>
        /// <param name="orderId">ID чека</param>
        PaymentTransactionEntityItem TryGetPaymentTransaction(Guid orderId);

        /// <summary>
        /// Сохранить информацию о транзакции по ID чека из локальной БД
        /// </summary>
        /// <param name="orderId">ID чека</param>
        /// <param name="transactionInfo">Строка информации о транзакции</param>
        /// <param name="documentJson">JSON-представление документа</param>
        void SaveTransaction(Guid orderId, string transactionInfo, string documentJson);
    }
}
