using System;
using Brarovo.Front.Api.EfstaFr.LocalStorage;

namespace Brarovo.Front.Api.EfstaFr.Interfaces
{
    /// <summary>
    /// сохраняет операции транзакций (<see cref="PaymentTransactionEntityItem"/>
    /// </summary>
    internal interface IStorage
    {
        /// <summary>
        /// Сохраняет кэшируемую операцию
        /// </summary>
        /// <param name="operation"></param>
        void CacheOperation<T>(T operation)
            where T : class;

        /// <summary>
        /// Получить первую операцию из списка в порядке добавления
        /// </summary>
        /// <returns></returns>
        CachedOperationEntityItem TryGetFirstCachedOperation();

        /// <summary>
        /// Содержит ли список кэшированных операций что-то
        /// </summary>
        /// <returns></returns>
        bool ContainsCachedOperations();

        /// <summary>
        /// Удаляет элемент из списка операций по специальному индексу <see cref="CachedOperationEntityItem.Index"/>
        /// </summary>
        /// <param name="index"></param>
        void RemoveCachedOperation(int index);

        /// <summary>
        /// Получить значение из информацию о транзакции из локальной БД
        /// </summary>
        /// <param name="orderId">Id чека</param>
        PaymentTransactionEntityItem TryGetPaymentTransaction(Guid orderId);

        /// <summary>
        /// Удалить значение из информацию о транзакции из локальной БД
        /// </summary>
        /// <param name="orderId">Id чека</param>
        void RemovePaymentTransaction(Guid orderId);

        /// <summary>
        /// Создать значение из информацию о транзакции из локальной БД
        /// </summary>
        /// <param name="paymentTransactionEntityItem">данные запси</param>
        void CreatePaymentTransaction(PaymentTransactionEntityItem paymentTransactionEntityItem);
    }
}
