/*
 * Acts as a cash register device for the host front API. It registers fiscal events with the
 * TallaTra service (session open and close, order payments, payment voids) and prints report and
 * receipt documents on host printers. Every fiscal operation first calls CheckState, so it needs
 * Start to have moved the instance to Running. A payment stores its transaction and receipt in
 * plugin data storage under the order id, and a refund needs that entry to build the void and then
 * removes it. Settings live in a static property, so the settings from the last constructor or
 * Setup call apply to all code that reads them.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Runtime.CompilerServices;
using System.Runtime.Remoting;
using System.Xml.Linq;
using Newtonsoft.Json;
using Brarovo.Front.Api.Data.Common;
using Brarovo.Front.Api.Data.Device;
using Brarovo.Front.Api.Data.Device.Results;
using Brarovo.Front.Api.Data.Device.Settings;
using Brarovo.Front.Api.Data.Device.Tasks;
using Brarovo.Front.Api.Data.Orders;
using Brarovo.Front.Api.Data.Print;
using Brarovo.Front.Api.Data.Security;
using Brarovo.Front.Api.Data.Warehouse;
using Brarovo.Front.Api.Devices;
using Brarovo.Front.Api.TallaTra.TallaTraProtocol;
using Brarovo.Front.Api.TallaTra.EfstServices;
using Brarovo.Front.Api.TallaTra.Helpers;
using Brarovo.Front.Api.TallaTra.LocalStorage;
using Brarovo.Front.Api.TallaTra.Resources;
using Brarovo.Front.Api.Exceptions;
using Brarovo.Front.Api.UI;

using Organization = Brarovo.Front.Api.Data.Organization;

namespace Brarovo.Front.Api.TallaTra.CashRegister
{
    public sealed class TallaTraCashRegister : ICashRegister
    {
        /// <summary>
        /// Passed to the host's pin authentication in GetCredentials.
        /// </summary>
        public const string PluginPin = "<PLUGIN_PIN>";
        /// <summary>
        /// Prefix of a host custom-data key completed with an order id. DoCheque reads it when the
        /// task's order cannot be found, to get the id of the order to use instead.
        /// </summary>
        public const string LastOrderIdKey = "LastOrderId_";

        /// <summary>
        /// Registers a session-opened transaction for the cashier. It then returns the empty
        /// result, with no printing.
        /// </summary>
        public CashRegisterResult DoOpenSession(OpenSessionTask task, IUser cashier, IViewManager viewManager)
        {
            LogMethodInfo();

            // Refuses with DeviceException unless Start has completed, so nothing reaches the
            // service from a stopped or starting register.
            CheckState();

            var transaction = TallaTraProtocol.Factory.CreateCafeSessionOpenedTransaction(cashier);
            var result = TallaTraService.Register(transaction);
            TallaTraService.CheckError(result.TraC.Result);

            return GetCashRegisterData();
        }

        /// <summary>
        /// A pay-in sends nothing to the service; the call only logs and returns the empty result.
        /// </summary>
        public CashRegisterResult DoPayIn(PayInTask task, IUser cashier, IViewManager viewManager)
        {
            LogMethodInfo();
            return GetCashRegisterData();
        }

        /// <summary>
        /// A pay-out sends nothing to the service; the call only logs and returns the empty result.
        /// </summary>
        public CashRegisterResult DoPayOut(PayOutTask task, IUser cashier, IViewManager viewManager)
        {
            LogMethodInfo();
            return GetCashRegisterData();
        }

        /// <summary>
        /// The X report is not sent to the service. It only prints the host's X_REPORT markup for
        /// this register on the report printer.
        /// </summary>
        public CashRegisterResult DoXReport(XReportTask task, IUser cashier, IViewManager viewManager)
        {
            LogMethodInfo();

            CheckState();

            var cashRegisterInfo = PluginContext.Operations.GetCashRegisterInfoById(DeviceId);
            Document document;
            // Markup errors are logged and rethrown unchanged, so the caller sees the original
            // exception and nothing is printed.
            try
            {
                document = PluginContext.Operations.GetReportMarkupById("X_REPORT", cashRegisterInfo);
            }
            catch (Exception ex)
            {
                Log.Error("Cannot get X-report markup.", ex);
                throw;
            }
            
            // A print failure does not throw here; PrintDocument records it as an audit event, and
            // the result is still returned.
            PrintDocument(PluginContext.Operations.GetReportPrinter(), document, cashier);

            return GetCashRegisterData();
        }

        /// <summary>
        /// The session to close is resolved first. The Z-report markup is fetched before the close
        /// transaction is registered, so a markup failure stops the call before anything is sent to
        /// the service. After the close is registered, the call writes an audit entry and then
        /// prints the report.
        /// </summary>
        public CashRegisterResult DoZReport(ICafeSession cafeSession, ZReportTask task, IUser cashier, IViewManager viewManager)
        {
            LogMethodInfo();

            CheckState();

            ICafeSession actualCafeSession;
            ICashRegisterInfo cashRegisterInfo;
            // When no session is passed, it is looked up through the register id in the static
            // settings. The call throws if no session is open for that register.
            if (cafeSession == null)
            {
                cashRegisterInfo = PluginContext.Operations.GetCashRegisterInfoById(DeviceSettings.DeviceId.Value);
                actualCafeSession = PluginContext.Operations.TryGetCafeSessionByCashRegister(cashRegisterInfo)
                                    ?? throw new DeviceException(TallaTraResources.CafeSessionIsClosedError);
            }
            else
            {
                actualCafeSession = cafeSession;
                cashRegisterInfo = cafeSession.CashRegister;
            }

            Document document;
            try
            {
                document = PluginContext.Operations.GetReportMarkupById("Z_REPORT", cashRegisterInfo);
            }
            catch (Exception ex)
            {
                Log.Error("Cannot get Z-report markup.", ex);
                throw;
            }

            // Registered only after the markup was obtained, keeping the service-side close and
            // the printable report together.
            var transaction = TallaTraProtocol.Factory.CreateCafeSessionClosedTransaction(cashier);
            var result = TallaTraService.Register(transaction);
            TallaTraService.CheckError(result.TraC.Result);

            // Audit the service/session/shift being closed.
            TallaTraService.RegisterAudit(
				AuditEvent.CafeSessionClosed,
				cashier,
				actualCafeSession.Number,
				actualCafeSession.OpenTime.ToCustomString());

			// Printing comes last, so a printer problem cannot stop the close that was already
			// registered; it only produces a PrinterUnavailable audit.
			PrintDocument(PluginContext.Operations.GetReportPrinter(), document, cashier);

            return GetCashRegisterData();
        }

        /// <summary>
        /// Предоставляет доступ к настройкам кассового аппарата. 
        /// </summary>
        internal static CashRegisterSettings DeviceSettings { get; private set; }

        /// <summary>
        /// Идентификатор кассового устройства.
        /// </summary>
        public Guid DeviceId { get; }

        /// <summary>
        /// Наименование кассового устройства.
        /// </summary>
        public string DeviceName => TallaTraResources.CashRegisterName;

        /// <summary>
        /// Static, so callers can authenticate through the given operation service without a
        /// register instance.
        /// </summary>
        public static ICredentials GetCredentials(IOperationService os)
        {
            return os.AuthenticateByPin(PluginPin);
        }

        /// <summary>
        /// CallerMemberName fills in the caller's name; for example, a call from DoXReport logs
        /// "TallaTraCashRegister.DoXReport".
        /// </summary>
        private static void LogMethodInfo([CallerMemberName] string methodName = null)
        {
            Log.Info("TallaTraCashRegister." + methodName);
        }

        /// <summary>
        /// Disposed in Unsubscribe through a null-conditional call, so a null value is simply
        /// skipped.
        /// </summary>
        private readonly IDisposable resources;

        /// <summary>
        /// Lifecycle flag: Start sets Starting and then Running, while Stop (also called by a
        /// failed Start) sets Stopped. CheckState accepts only Running.
        /// </summary>
        private State state = State.Stopped;

        /// <summary>
        /// Конструктор.
        /// </summary>
        /// <param name="deviceId">
        /// Идентификатор устройства.
        /// </param>
        /// <param name="settings">
        /// Настройки устройства.
        /// </param>
        public TallaTraCashRegister(Guid deviceId, CashRegisterSettings settings)
        {
            // Validated before anything is assigned, so a failed construction leaves the shared
            // static settings and the service address unchanged.
            if (settings == null)
            {
                throw new ArgumentNullException(nameof(settings));
            }

            DeviceId = deviceId;

            // The service address is pushed from the settings before they are stored; Setup
            // repeats this for new settings.
            ConfigService.UpdateEfrAddress(settings.GetHost(), settings.GetPort(), "cash register settings");

            DeviceSettings = settings;
            Log.Info("Current settings:" + settings.DumpToString());
        }

        /// <summary>
        /// Отменяет подписку на счет-заказы. Освобождает региструемые ссылки отображений.
        /// </summary>
        private void Unsubscribe()
        {
            // Every exception is swallowed: RemotingException silently and any other after
            // logging. As a result, Stop and Start never fail because of disposal.
            try
            {
                resources?.Dispose();
            }
            catch (RemotingException)
            {
                // do not log remoting exception.
                // fixes System.Runtime.Remoting.RemotingException: Object '/f7c266fe_96ae_4b2e_94b8_ac645ed6804a/wa9lpLeTZBgwQpDMl8Y3Ow==_84.rem' has been disconnected or does not exist at the server.
            }
            catch (Exception ex)
            {
                PluginContext.Log.Error("Unexpected exception.", ex);
            }
        }

        /// <summary>
        /// Maximum age of an open session for cheques. In the error message its TotalHours gives
        /// 24.
        /// </summary>
        private static readonly TimeSpan MaxCafeSessionDuration = TimeSpan.FromDays(1);

        /// <summary>
        /// Завершает заказ фискальным чеком.
        /// </summary>
        /// <param name="chequeTask">Задача.</param>
        /// <param name="viewManager">Менеджер ui.</param>
        /// <param name="context">Контекст устройства.</param>
        /// <param name="operationService">доступ к некоторым методам API.</param>
        /// <returns>Результат операции печати.</returns>
        public CashRegisterResult DoCheque(ChequeTask chequeTask, IViewManager viewManager, IOperationDataContext context, IOperationService operationService)
        {
            LogMethodInfo();
            
            CheckState();
            // Fails before any fiscal work if no session is open or the open session is older than
            // one day.
            CheckDayShiftTimeout();
            
            // When the task carries prepayment ids, the cheque is skipped entirely: nothing is
            // registered or printed, and the empty result is returned.
            if (chequeTask.PrepaymentIds.Any())
            {
                Log.Info(string.Format(
                    "Skip prepays ({0}) for order #{1} ({2}).",
                    string.Join(", ", chequeTask.PrepaymentIds),
                    chequeTask.OrderNumber,
                    chequeTask.OrderId));
                return GetCashRegisterData();
            }

            var cashier = PluginContext.Operations.GetUserById(chequeTask.CashierId);
            // Fallback: if the task's order id is unknown, the custom data under LastOrderId_ plus
            // that id holds another order id. It is parsed with new Guid, which throws
            // ArgumentNullException when no data exists and FormatException for text that is not a
            // Guid.
            var order = PluginContext.Operations.TryGetOrderById(chequeTask.OrderId);
            if (order == null)
            {
                var lastOrderIdStr = PluginContext.Operations.TryGetCustomData($"{LastOrderIdKey}{chequeTask.OrderId}");
                order = PluginContext.Operations.TryGetOrderById(new Guid(lastOrderIdStr));
            }

            Document document;

            // Both branches set the receipt document through the out parameter. Refunds also need
            // the view manager to ask for a reason.
            CashRegisterResult result = chequeTask.IsRefund
                ? DoRefund(chequeTask, viewManager, cashier, order, out document)
                : DoFiscalCheque(chequeTask, cashier, order, out document);

            // The print decision comes after the fiscal registration, so declining or failing to
            // print never undoes a registered payment or void.
            if (NeedToPrintReceipt(viewManager))
            {
                PrintReceipt(cashier, order, document);
            }

            return result;

        }

        /// <summary>
        /// Returns the shared button's PrintFiscalCheque flag. When the popup setting is on, the
        /// cashier's OK/Cancel answer overwrites that flag first; otherwise the button's current
        /// state decides.
        /// </summary>
        private bool NeedToPrintReceipt(IViewManager viewManager)
        {
            if (DeviceSettings.NeedPrintReceiptPopup())
            {
                PrintFiscalChequeButton.Instance.SetButtonState(
                    viewManager.ShowOkCancelPopup(
                        TallaTraResources.PrintReceiptPopupDialogTitle,
                        TallaTraResources.PrintDialogMessage,
                        null,
                        null));
            }

            return PrintFiscalChequeButton.Instance.PrintFiscalCheque;
        }

        private void PrintReceipt(IUser cashier, IOrder order, Document document)
        {
            // Prefers the bill printer of the order's first section and falls back to the receipt
            // cheque printer. If neither exists, no receipt is printed and no error is raised.
            var printer = PluginContext.Operations.TryGetBillPrinter(order.GetFirstSectionOrDefault(), true)
                          ?? PluginContext.Operations.TryGetReceiptChequePrinter(true);
            if (printer != null)
            {
                PrintDocument(printer, document, cashier);
            }
        }

        private void CheckState()
        {
            if (state != State.Running)
            {
                throw new DeviceException(TallaTraResources.DeviceNotInitedError);
            }
        }

        /// <summary>
        /// Compares local time with the session's open time. For example, a session opened
        /// yesterday at 09:00 and checked at 09:30 today is 24.5 hours old, which exceeds the
        /// one-day limit, so the call throws.
        /// </summary>
        private void CheckDayShiftTimeout()
        {
            var cashRegisterInfo = PluginContext.Operations.GetCashRegisterInfoById(DeviceId);
            var cafeSession = PluginContext.Operations.TryGetCafeSessionByCashRegister(cashRegisterInfo)
                              ?? throw new DeviceException(TallaTraResources.CafeSessionIsClosedError);

            if (DateTime.Now - cafeSession.OpenTime > MaxCafeSessionDuration)
            {
                throw new DeviceException(TallaTraResources.TooLongCafeSessionErrorFormat, MaxCafeSessionDuration.TotalHours);
            }
        }

        /// <summary>
        /// Shared with other plugin code. The host's boolean print result is logged; false only
        /// records a PrinterUnavailable audit for the cashier and never throws.
        /// </summary>
        internal static void PrintDocument(IPrinterQueueRef printer, Document document, IUser cashier)
        {
            Log.Info("Start PrintDocument");
            var printed = PluginContext.Operations.Print(printer, document, false);
            Log.Info($"result = {printed}");
            if (!printed)
            {
                TallaTraService.RegisterAudit(AuditEvent.PrinterUnavailable, cashier);
            }
            Log.Info("End PrintDocument");
        }

        /// <summary>
        /// Registers the order payment and stores it with its receipt document, so a later refund
        /// can void it.
        /// </summary>
        private CashRegisterResult DoFiscalCheque(ChequeTask chequeTask, IUser cashier, IOrder order, out Document document)
        {
            Log.Info($"Start of payment for order #{order.Number} ({order.Id}).");

            Transaction transaction = null;
            RootTransactionCompletion completion = null;

            // An existing entry for this order blocks a second payment registration until a refund
            // removes it.
            if (TallaTraPlugin.DataStorage.TryGetPaymentTransaction(order.Id) != null)
            {
                var message = $"There is stored transaction to payment of order #{order.Number} ({order.Id}).";
                Log.Error(message);
                throw new DeviceException(message);
            }

            transaction = TallaTraProtocol.Factory.CreateOrderTransaction(chequeTask, order, cashier);
            completion = TallaTraService.Register(transaction);
            TallaTraService.CheckError(completion.TraC.Result);

            // Serialized as TransactionInfo with the same flag that DoRefund uses to deserialize
            // it, so the stored JSON can rebuild the void transaction.
            var transactionInfoJson = JsonHelper.SerializeToJson(new TransactionInfo(transaction, completion), true);
            document = PrintDocumentGenerator.GenerateReceiptDocument(transaction, completion, order);
            var documentJson = JsonConvert.SerializeObject(document);
            // The stored transaction is keyed by order.Id, as the lookup above, also when the order
            // was found through the LastOrderId_ mapping.
            TallaTraPlugin.DataStorage.CreatePaymentTransaction(order.Id, transactionInfoJson, documentJson);

            // The service receipt's document number becomes the document and sale number of the
            // result.
            return GetCashRegisterData(completion.TraC.SimpleReceipt.DocumentNumber);
        }

        /// <summary>
        /// Needs the transaction stored by DoFiscalCheque for this order id. The void is built from
        /// that transaction and from a reason entered by the cashier.
        /// </summary>
        private CashRegisterResult DoRefund(ChequeTask chequeTask, IViewManager viewManager, IUser cashier, IOrder order, out Document document)
        {
            Log.Info($"Start of payment return for order #{chequeTask.OrderNumber} ({order.Id}).");

            Transaction transaction = null;
            RootTransactionCompletion completion = null;

            var storedTransaction = TallaTraPlugin.DataStorage.TryGetPaymentTransaction(order.Id);
            if (storedTransaction == null)
            {
                var message = $"There is no stored transaction to return payment of order #{chequeTask.OrderNumber} ({order.Id}).";
                Log.Error(message);
                throw new DeviceException(message);
            }

            // The keyboard accepts up to 255 characters. An empty or whitespace-only entry asks
            // whether to continue: Yes shows the keyboard again, and No cancels the refund with a
            // DeviceException. Without a view manager, the reason stays null, a warning is logged,
            // and the void proceeds.
            string reason = null;
            if (viewManager != null)
            {
                while (true)
                {
                    reason = viewManager.ShowKeyboard(
                        string.Format(TallaTraResources.InputPaymentReturnReasonTitleFormat, chequeTask.OrderNumber),
                        "",
                        false,
                        255,
                        false,
                        false,
                        null,
                        null);

                    if (!string.IsNullOrWhiteSpace(reason))
                    {
                        break;
                    }

                    if (!viewManager.ShowYesNoPopup(
                            TallaTraResources.WarningTitle,
                            TallaTraResources.InputPaymentReturnReasonCancellationConfirmation,
                            null,
                            null))
                    {
                        Log.Warn($"Payment return canceled for order #{chequeTask.OrderNumber} ({chequeTask.OrderId}).");
                        throw new DeviceException(TallaTraResources.PaymentReturnCanceled, chequeTask.OrderNumber);
                    }
                }
            }
            else
            {
                Log.Warn($"Payment return reason is not specified for order #{chequeTask.OrderNumber} ({chequeTask.OrderId}).");
            }

            var transactionInfo = JsonHelper.DeserializeFromJson<TransactionInfo>(storedTransaction.TransactionInfo, true);
            transaction = TallaTraProtocol.Factory.CreateOrderTransactionVoid(chequeTask, order, cashier, transactionInfo, reason);
            completion = TallaTraService.RegisterVoid(transaction);
            TallaTraService.CheckError(completion.TraC.Result);

            // Removed only after the void is registered and its result checked. Removing the entry
            // lets DoFiscalCheque accept a new payment for the order.
            TallaTraPlugin.DataStorage.RemovePaymentTransaction(order.Id);
            document = PrintDocumentGenerator.GenerateReceiptDocument(transaction, completion, order);

            return GetCashRegisterData(completion.TraC.SimpleReceipt.DocumentNumber);
        }

        /// <summary>
        /// Every number and reference is null and every string is empty; callers that need them
        /// fill them in afterwards.
        /// </summary>
        public CashRegisterResult GetCashRegisterData()
        {
            LogMethodInfo();
            return new CashRegisterResult(null, null, null, "", null, null, null, "", "", "", null);
        }

        /// <summary>
        /// Parses with invariant culture, so "00042" gives 42 for both DocumentNumber and
        /// SaleNumber. Text that is not an integer throws FormatException.
        /// </summary>
        internal CashRegisterResult GetCashRegisterData(string documentNumberStr)
        {
            var result = GetCashRegisterData();
            var documentNumber = int.Parse(documentNumberStr, NumberStyles.Integer, CultureInfo.InvariantCulture);
            result.DocumentNumber = documentNumber;
            result.SaleNumber = documentNumber;
            return result;
        }

        /// <summary>
        /// Declares no text, barcode, logo or QR printing, a width of 40 for all three fonts, no
        /// cancellation, and non-fiscal prepay cheques.
        /// </summary>
        public CashRegisterDriverParameters GetCashRegisterDriverParameters()
        {
            LogMethodInfo();
            return new CashRegisterDriverParameters
            {
                CanPrintText = false,
                CanPrintBarcode = false,
                CanPrintLogo = false,
                CanPrintQRCode = false,
                CanUseFontSizes = false,
                Font0Width = 40,
                Font1Width = 40,
                Font2Width = 40,
                IsCancellationSupported = false,
                ZeroCashOnClose = true,
                IsBillTaskSupported = false,
                PrintNonFiscalPrepayCheque = true
            };
        }

        /// <summary>
        /// Returns a default status object.
        /// </summary>
        public CashRegisterStatus GetCashRegisterStatus(GetCashRegisterStatusTask task)
        {
            LogMethodInfo();
            return new CashRegisterStatus();
        }

        /// <summary>
        /// Maps each lifecycle state to its localized status text. It also reports the static
        /// settings shared by all instances.
        /// </summary>
        public DeviceInfo GetDeviceInfo()
        {
            LogMethodInfo();

            var comment = "";
            switch (state)
            {
                case State.Starting:
                    comment = TallaTraResources.StatusStarting;
                    break;
                case State.Running:
                    comment = TallaTraResources.StatusRunning;
                    break;
                case State.Stopped:
                    comment = TallaTraResources.StatusStopped;
                    break;
            }

            return new DeviceInfo
            {
                State = state,
                Comment = comment,
                Settings = DeviceSettings
            };
        }

        /// <summary>
        /// Reports an empty command list with the flag set to false.
        /// </summary>
        public QueryInfoResult GetQueryInfo()
        {
            LogMethodInfo();
            return new QueryInfoResult(new List<SupportedCommand>(), false);
        }

        /// <summary>
        /// Sends the receipt printer a document whose markup is a single "pulse" element. The print
        /// result is not checked. With no receipt printer, nothing happens and nothing is logged.
        /// </summary>
        public void OpenDrawer(IUser cashier, IViewManager viewManager)
        {
            LogMethodInfo();

            var printer = PluginContext.Operations.TryGetReceiptChequePrinter(true);
            if (printer != null)
            {
                var document = new Document { Markup = new XElement("pulse") };
                PluginContext.Operations.Print(printer, document, false);
                PluginContext.Log.InfoFormat(cashier.Name + " open drawer.");
            }
        }

        /// <summary>
        /// Removing the device only stops it.
        /// </summary>
        public void RemoveDevice()
        {
            LogMethodInfo();
            Stop();
        }

        /// <summary>
        /// The null check comes before logging and stopping. Stop runs first and registers its
        /// audit under the old settings. A settings object of another type fails the cast with
        /// InvalidCastException, after the register has already stopped.
        /// </summary>
        public void Setup(DeviceSettings newSettings)
        {
            if (newSettings == null)
            {
                throw new ArgumentNullException(nameof(newSettings));
            }

            LogMethodInfo();

            Stop();

            DeviceSettings = (CashRegisterSettings)newSettings;
            ConfigService.UpdateEfrAddress(DeviceSettings.GetHost(), DeviceSettings.GetPort(), "cash register settings");
            Log.Info("New settings:" + DeviceSettings.DumpToString());

            if (newSettings.Autorun)
            {
                Start();
            }
        }

        /// <summary>
        /// Starting is set before the work. On failure, Stop returns the register to Stopped and
        /// the exception is rethrown. Only after both steps succeed is the start audited and the
        /// state set to Running.
        /// </summary>
        public void Start()
        {
            LogMethodInfo();

            state = State.Starting;
            try
            {
                Log.Info("PosInfo:" + GetPosInfoStr(DeviceId));
                // Unsubscribe swallows its own exceptions, so failures caught here come from
                // building the POS info.
                Unsubscribe();
            }
            catch (Exception)
            {
                Stop();
                throw;
            }

            TallaTraService.RegisterAudit(AuditEvent.CashRegisterStarted, null);
            state = State.Running;
        }

        /// <summary>
        /// Builds a framed multi-line log banner with labels padded to one column. The register
        /// lookup uses the Try variant, so an unknown id leaves name and number empty instead of
        /// throwing.
        /// </summary>
        private static string GetPosInfoStr(Guid deviceId)
        {
            var terminal = RestaurantHelpers.CurrentTerminal;
            var cashRegisterInfo = PluginContext.Operations.TryGetCashRegisterInfoById(deviceId);
            var restaurant = RestaurantHelpers.CurrentRestaurant;

            return Environment.NewLine
                   + "************************************************************"
                   + Environment.NewLine + "CompanyName          " + RestaurantHelpers.GetCompanyName()
                   + Environment.NewLine + "Country              " + restaurant.LegalAddressDetailed?.Country
                   + Environment.NewLine + "TaxId                " + restaurant.TaxId
                   + Environment.NewLine + "Code_NAF/APE         " + restaurant.AccountingReasonCode
                   + Environment.NewLine + "TL                   " + RestaurantHelpers.TransactionLocation
                   + Environment.NewLine + "Address              " + restaurant.LegalAddress
                   + Environment.NewLine + "Postcode             " + restaurant.LegalAddressDetailed?.ZipCode
                   + Environment.NewLine + "City                 " + restaurant.LegalAddressDetailed?.City
                   + Environment.NewLine + "Number_SIRET         " + restaurant.RegistrationNumber
                   + Environment.NewLine + "TT                   " + RestaurantHelpers.TransactionTerminal
                   + Environment.NewLine + "Version              " + ConfigService.Config.LastAppVersion
                   + $"{Environment.NewLine}CashRegisterId       {deviceId}"
                   + Environment.NewLine + "CashRegisterName     " + cashRegisterInfo?.Name
                   + $"{Environment.NewLine}CashRegisterNumber   {cashRegisterInfo?.Number}"
                   + $"{Environment.NewLine}TerminalId           {terminal.Id}"
                   + Environment.NewLine + "DepartmentCode       " + restaurant.DepartmentCode
                   + Environment.NewLine + "TerminalName         " + terminal.Name
                   + Environment.NewLine
                   + "************************************************************";
        }

        /// <summary>
        /// Also called by Setup, RemoveDevice and a failed Start. Each call registers a stopped
        /// audit with no user before setting Stopped.
        /// </summary>
        public void Stop()
        {
            LogMethodInfo();

            Unsubscribe();
            TallaTraService.RegisterAudit(AuditEvent.CashRegisterStopped, null);
            state = State.Stopped;
        }
    }
}
