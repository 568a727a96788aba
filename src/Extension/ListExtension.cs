/*
 * Maps cheque payments to protocol payment entries, keeping their order. Each name becomes the
 * description and each sum is formatted with ToMoneyString. An empty list gives an empty list, and
 * a null list makes Select throw.
 */
using Brarovo.Front.Api.EfstaFr.Service.Project.EfstaFrProtocol;
using System.Collections.Generic;
using System.Linq;

namespace Brarovo.Front.Api.EfstaFr.Extension
{
    internal static class ListExtension
    {
        internal static List<Payment> GetPaymentsList(this List<Data.Device.Tasks.ChequePayment> chequePayments)
        {
            List <Payment> paymentListSend = new List<Payment>();
            paymentListSend.AddRange(chequePayments.Select(cp => new Payment { Description = cp.Name, Amount = cp.Sum.ToMoneyString() }));
            return paymentListSend;
        }
    }
}
