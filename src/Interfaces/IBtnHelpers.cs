using Brarovo.Front.Api.Data.Device;
using Brarovo.Front.Api.Data.Orders;
using Brarovo.Front.Api.UI;

namespace Brarovo.Front.Api.EfstaFr.Interfaces
{
    /// <summary>
    /// Кнопки печати копии фискального чека закрытого и прошлого заказа
    /// </summary>
    internal interface IBtnHelpers
    {
        /// <summary>
        /// Вызывает контроллер печати чека
        /// </summary>
        /// <param name="vm"></param>
        /// <param name="closedOrder"></param>
        /// <param name="cashRegister"></param>
        void BtnPrintReceipt(IViewManager vm, IOrder closedOrder, ICashRegisterInfo cashRegister);

        /// <summary>
        /// Вызывает экран печати чека по времени и посадки
        /// </summary>
        /// <param name="vm"></param>
        /// <param name="pastOrder"></param>
        void BtnPrintReceipt(IViewManager vm, PastOrder pastOrder);
    }
}
