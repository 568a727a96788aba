/*
 * Builds printable documents for an order from a transaction and its completion. The bill and
 * receipt variants take the same inputs.
 */
using Brarovo.Front.Api.Data.Orders;
using Brarovo.Front.Api.Data.Print;
using Brarovo.Front.Api.EfstaFr.Service.Project.EfstaFrProtocol;

namespace Brarovo.Front.Api.EfstaFr.Interfaces
{
    internal interface IPrintDocumentGenerator
    {
        Document GenerateBillDocument(Transaction tra, RootTransactionCompletion trac, IOrder order);

        Document GenerateReceiptDocument(Transaction tra, RootTransactionCompletion trac, IOrder order);
    }
}
