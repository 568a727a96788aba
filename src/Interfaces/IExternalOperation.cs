using System;
using Newtonsoft.Json;
using Brarovo.Front.Api.EfstaFr.LocalStorage;

namespace Brarovo.Front.Api.EfstaFr.Interfaces
{
    /// <summary>
    /// Операция для вызова в клиенте
    /// </summary>
    internal interface IExternalOperation
    {
        /// <summary>
        /// Название получения данных
        /// </summary>
        string OperationNameGetData { get; }

        /// <summary>
        /// Название сохранения данных
        /// </summary>
        string OperationNameSaveData { get; }

        /// <summary>
        /// Возвращает информацию о транзакции из локальной БД
        /// </summary>
        /// <param name="orderId">Id закрытого заказа</param>
        /// <returns></returns>
        PaymentTransactionEntityItem GetPaymentTransactionByOrderId(Guid orderId);

        /// <summary>
        /// Сохранить транзакции
        /// </summary>
        /// <param name="args">
        /// transactionInfo - (<see cref="Models.TransactionInfo"/>) сериализованная информация о транзакции фискализации,
        /// documentJson  - (<see cref="Data.Print.Document"/>)JSON-представление документа
        /// orderId - Id закрытого заказа
        /// </param>
        byte[] SavePaymentTransaction((byte[] data, string id, int scheduledDatabase, Guid processId) args);

        /// <summary>
        /// Отправить информацию о транзакции из локальной БД
        /// </summary>
        /// <param name="args">
        /// transactionInfo - (<see cref="Models.TransactionInfo"/>) сериализованная информация о транзакции фискализации,
        /// documentJson  - (<see cref="Data.Print.Document"/>)JSON-представление документа
        /// orderId - Id закрытого заказа
        /// </param>
        byte[] SendPaymentTransaction((byte[] data, string id, int scheduledDatabase, Guid processId) args);

        /// <summary>
        /// Вызывает серверную операцию для сохранения транзакции
        /// </summary>
        /// <param name="newPaymentTransaction"> данные записи</param>
        void SendPaymentTransaction(PaymentTransactionEntityItem newPaymentTransaction);
    }
}
