using System;
using Brarovo.Front.Api.UI;

namespace Brarovo.Front.Api.EfstaFr.Interfaces
{
    /// <summary>
    /// Кнопка приоритетной печати фискального чека
    /// </summary>
    internal interface IPrintFiscalChequeButton
    {
        /// <summary>
        /// Регистрация кнопки под меню
        /// </summary>
        IDisposable RegisterButton();

        /// <summary>
        /// Значение кнопки свойства из IPrintFiscalChequeButton.RegisterButton
        /// </summary>
        IDisposable ButtonObj { get; set; }

        /// <summary>
        /// Установка состояния кнопки
        /// </summary>
        /// <param name="isChecked"></param>
        void SetButtonState(bool isChecked);

        /// <summary>
        /// Заказ в процессе печати фискального чека
        /// </summary>
        bool PrintFiscalCheque { get; }
    }
}
