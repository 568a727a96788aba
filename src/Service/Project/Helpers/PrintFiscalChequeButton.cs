/*
 * Tracks whether fiscal receipts get printed. RegisterButton seeds PrintFiscalCheque from the
 * PrintFiscalReceipt setting and adds a host toggle button, whose callback copies each cashier
 * click back into the flag. SetButtonState changes the flag and the shown button state together.
 * It passes ButtonObj to the host, so RegisterButton must run before it.
 */
using System;
using Brarovo.Front.Api.EfstaFr.Interfaces;
using Brarovo.Front.Api.EfstaFr.Resources;
using Brarovo.Front.Api.EfstaFr.Service.CashRegisterFactories;

namespace Brarovo.Front.Api.EfstaFr.Service.Project.Helpers
{
    /// <summary>
    /// The toggle the cashier switches to have fiscal receipts printed or not; it starts in the
    /// state of the PrintFiscalReceipt device setting.
    /// </summary>
    internal class PrintFiscalChequeButton : IPrintFiscalChequeButton
    {
        private readonly IPluginContextWrapper _pluginContext;
        private readonly ISettingsHelpers _settingsHelpers;

        public PrintFiscalChequeButton(IPluginContextWrapper pluginContext, ISettingsHelpers settingsHelpers)
        {
            _pluginContext = pluginContext;
            _settingsHelpers = settingsHelpers;
        }

        /// <summary>
        /// Holds the handle that AddToggleButton returned, which RegisterButton also hands to its
        /// caller; it stays null until RegisterButton has run.
        /// </summary>
        public IDisposable ButtonObj { get; set; }

        public bool PrintFiscalCheque { get; private set; }

        public IDisposable RegisterButton()
        {
            PrintFiscalCheque = _settingsHelpers.PrintFiscalReceipt.Value;
            ButtonObj = _pluginContext.Operation.AddToggleButton(EfstaFrResources.PrintFiscalReceiptButtonActiveTitleText,
                PrintFiscalCheque, isChecked => PrintFiscalCheque = isChecked);
            return ButtonObj;
        }

        public void SetButtonState(bool isChecked)
        {
            // The flag is set before the host call, so it holds the new value even if updating the
            // shown button fails.
            PrintFiscalCheque = isChecked;
            _pluginContext.Operation.SetToggleButtonState(ButtonObj, isChecked);
        }
    }
}
