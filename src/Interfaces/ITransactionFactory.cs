/*
 * Turns front-end objects such as orders, cheque tasks and users into protocol objects. The
 * duplicate and void variants also take the TransactionInfo of an earlier transaction and a reason
 * string.
 */
using Brarovo.Front.Api.Data.Device.Tasks;
using Brarovo.Front.Api.Data.Orders;
using Brarovo.Front.Api.Data.Security;
using Brarovo.Front.Api.EfstaFr.Models;
using Brarovo.Front.Api.EfstaFr.Service.Project.EfstaFrProtocol;

namespace Brarovo.Front.Api.EfstaFr.Interfaces
{
    /// <summary>
    /// Создание транзакций, аудита и конфигурации
    /// </summary>
    internal interface ITransactionFactory
    {
        /// <summary>
        /// user defaults to null, and descriptionParams is a params array, so callers may pass only
        /// the event.
        /// </summary>
        Audit CreateAudit(AuditEvent auditEvent, IUser user = null, params object[] descriptionParams);

        Transaction CreateCafeSessionClosedTransaction(IUser cashier);

        Transaction CreateCafeSessionOpenedTransaction(IUser cashier);

        Configuration CreateConfiguration();

        Transaction CreateOrderBill(IOrder order, IUser user);

        Transaction CreateOrderBillDuplicate(IOrder order, IUser user, TransactionInfo transactionInfo, string reason);

        Transaction CreateOrderTransaction(ChequeTask chequeTask, IOrder order, IUser cashier);

        Transaction CreateOrderTransactionVoid(ChequeTask chequeTask, IUser cashier, TransactionInfo transactionInfo, string reason);
    }
}
