using Brarovo.Front.Api.Data.Print;
using Brarovo.Front.Api.Data.Security;

namespace Brarovo.Front.Api.EfstaFr.Interfaces
{
    /// <summary>
    /// Обёртка печати
    /// </summary>
    internal interface IPrintDocument
    {
        /// <summary>
        /// Выполняет локальную печать документа на принтере
        /// </summary>
        /// <param name="printer">Принтер</param>
        /// <param name="document">Печатаемый документ</param>
        /// <param name="cashier">Кассир для регистрации печати в аудите</param>
        void Print(IPrinterQueueRef printer, Document document, IUser cashier);
    }
}
