/*
 * Drives a fiscal cash register through an external fiscal service. Start and Stop switch a
 * private state, and the fiscal operations call CheckState first, so they run only while that
 * state is Running. DoCheque turns a cheque task into a payment or void transaction, registers it,
 * checks the service result, then stores or removes a per-order transaction record so a later
 * refund can find its parent, and prints a receipt. DoOpenSession and DoZReport register shift
 * open and close transactions, while the X and Z reports print markup supplied by the host. When
 * an order is not found by the task's id, DoCheque reads the past order id that
 * EfstaFrChequeTaskProcessor saved under LastOrderIdKey.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Runtime.CompilerServices;
using Brarovo.Front.Api;
using Brarovo.Front.Api.Attributes;
using Brarovo.Front.Api.Attributes.JetBrains;
using Brarovo.Front.Api.Data.Device;
using Brarovo.Front.Api.Data.Device.Settings;
using Brarovo.Front.Api.Data.Device.Tasks;
using Brarovo.Front.Api.Data.Orders;
using Brarovo.Front.Api.Data.Print;
using Brarovo.Front.Api.Data.Security;
using Brarovo.Front.Api.Data.Device.Results;
using Brarovo.Front.Api.Data.Organization;
using Brarovo.Front.Api.Devices;
using Brarovo.Front.Api.EfstaFr.EfstaFrProtocol;
using Brarovo.Front.Api.EfstaFr.Helpers;
using Brarovo.Front.Api.EfstaFr.LocalStorage;
using Brarovo.Front.Api.EfstaFr.Resources;
using Brarovo.Front.Api.Exceptions;
using Brarovo.Front.Api.UI;
using Document = Brarovo.Front.Api.Data.Print.Document;


namespace Brarovo.Front.Api.EfstaFr
{
    /// <summary>
    /// Fiscal cash-register driver that forwards sales, refunds and shift open/close to the
    /// external fiscal service. Every fiscal operation requires state Running, which only Start sets.
    /// </summary>
    [UsedImplicitly]
    public sealed class EfstaFrCashRegister : ICashRegister
    {
        public const string PluginPin = "<plugin-pin>";
        /// <summary>
        /// Prefix of the custom-data key that maps a cheque task's order id to the past order id.
        /// BeforeDoChequeAction in EfstaFrChequeTaskProcessor writes it, and DoCheque reads it; both
        /// sides must build the key the same way.
        /// </summary>
        public const string LastOrderIdKey = "LastOrderId_";

        /// <summary>
        /// Replaced by Setup and reported by GetDeviceInfo. DoZReport reads its DeviceId when it
        /// has to resolve the session itself.
        /// </summary>
        private CashRegisterSettings settings;
        /// <summary>
        /// Starts as Stopped. Start sets Running only after its checks and audit succeed, and Stop
        /// always resets it to Stopped.
        /// </summary>
        private State state = State.Stopped;
        /// <summary>
        /// Disposed by Unsubscribe, which is called from Start and Stop. Nothing in this class
        /// assigns it, so the null-conditional dispose matters.
        /// </summary>
        private readonly IDisposable resources;

        public Guid DeviceId { get; }
        public string DeviceName => EfstaFrResources.CashRegisterName;

        public static ICredentials GetCredentials(IOperationService os)
        {
            // Authenticates with the fixed plugin PIN, so the operations run under the plugin's
            // own user rather than the cashier's.
            return os.AuthenticateByPin(PluginPin);
        }

        /// <summary>
        /// A shift older than this blocks cheques in CheckDayShiftTimeout. For example, a session
        /// opened 25 hours ago fails, and the error reports 24 hours.
        /// </summary>
        private static readonly TimeSpan MaxCafeSessionDuration = TimeSpan.FromDays(1);


        /// <summary>
        /// CallerMemberName fills in the name of the calling method, so a call from Start logs
        /// "EfstaFrCashRegister.Start" without passing any argument.
        /// </summary>
        private static void LogMethodInfo([CallerMemberName] string methodName = null)
        {
            Log.Info($"{nameof(EfstaFrCashRegister)}.{methodName}");
        }

        public EfstaFrCashRegister(Guid deviceId, CashRegisterSettings settings)
        {
            if (settings == null)
            {
                throw new ArgumentNullException(nameof(settings));
            }

            DeviceId = deviceId;
            // The fiscal service address is pushed to the configuration before any operation can
            // run. Setup repeats this step whenever the settings change.
            ConfigService.UpdateEfrAddress(settings.GetHost(), settings.GetPort(), "cash register settings");

            this.settings = settings;
            Log.Info($"Current settings:{settings.DumpToString()}");
        }

        public DeviceInfo GetDeviceInfo()
        {
            LogMethodInfo();

            // Stays empty for any state other than the three handled below.
            string comment = "";
            switch (state)
            {
                case State.Starting:
                    comment = EfstaFrResources.StatusStarting;
                    break;
                case State.Running:
                    comment = EfstaFrResources.StatusRunning;
                    break;
                case State.Stopped:
                    comment = EfstaFrResources.StatusStopped;
                    break;
            }

            var info = new DeviceInfo();
            info.State = state;
            info.Comment = comment;
            info.Settings = settings;

            return info;
        }

        /// <summary>
        /// State is Starting while the checks run. If logging the POS info or unsubscribing throws,
        /// Stop resets the state to Stopped and the exception is rethrown, so a failed start never
        /// leaves the device in Running.
        /// </summary>
        public void Start()
        {
            LogMethodInfo();

            // Starting is what GetDeviceInfo reports while the checks below run. CheckState
            // rejects every fiscal call until Running is set.
            state = State.Starting;

            try
            {
                Log.Info($"PosInfo:{GetPosInfoStr(DeviceId)}");

                // Unsubscribe swallows its own exceptions. Anything reaching the catch below
                // therefore comes from building or logging the POS info.
                Unsubscribe();
            }
            catch (Exception)
            {
                Stop();

                throw;
            }

            // The audit event is written before the state becomes Running, so no cheque can be
            // processed ahead of the start record.
            EfstaFrService.RegisterAudit(AuditEvent.CashRegisterStarted);

            state = State.Running;
        }

        /// <summary>
        /// Builds a framed block of name/value lines describing the company, the restaurant's legal
        /// data, the terminal and the register. The address details and the register info are read
        /// with null-conditionals, so missing values print as blank. Start uses this block only for
        /// its log.
        /// </summary>
        private static string GetPosInfoStr(Guid deviceId)
        {
            ITerminal currentTerminal = RestaurantHelpers.CurrentTerminal;
            var cashRegisterInfo = PluginContext.Operations.TryGetCashRegisterInfoById(deviceId);

            return $@"{Environment.NewLine}************************************************************{Environment.NewLine}CompanyName          {RestaurantHelpers.GetCompanyName()}{Environment.NewLine}Country              {RestaurantHelpers.CurrentRestaurant.LegalAddressDetailed?.Country}{Environment.NewLine}TaxId                {RestaurantHelpers.CurrentRestaurant.TaxId}{Environment.NewLine}Code_NAF/APE         {RestaurantHelpers.CurrentRestaurant.AccountingReasonCode}{Environment.NewLine}TL                   {RestaurantHelpers.TransactionLocation}{Environment.NewLine}Address              {RestaurantHelpers.CurrentRestaurant.LegalAddress}{Environment.NewLine}Postcode             {RestaurantHelpers.CurrentRestaurant.LegalAddressDetailed?.ZipCode}{Environment.NewLine}City                 {RestaurantHelpers.CurrentRestaurant.LegalAddressDetailed?.City}{Environment.NewLine}Number_SIRET         {RestaurantHelpers.CurrentRestaurant.RegistrationNumber}{Environment.NewLine}TT                   {RestaurantHelpers.TransactionTerminal}{Environment.NewLine}Version              {ConfigService.Config.LastAppVersion}{Environment.NewLine}CashRegisterId       {deviceId}{Environment.NewLine}CashRegisterName     {cashRegisterInfo?.Name}{Environment.NewLine}CashRegisterNumber   {cashRegisterInfo?.Number}{Environment.NewLine}TerminalId           {currentTerminal.Id}{Environment.NewLine}DepartmentCode       {RestaurantHelpers.CurrentRestaurant.DepartmentCode}{Environment.NewLine}TerminalName         {currentTerminal.Name}{Environment.NewLine}************************************************************";
        }

        public void Stop()
        {
            LogMethodInfo();

            // Releasing resources comes before the audit, and the state is set last. Stop can be
            // called when the device is already stopped, for example from a failed Start or from
            // Setup, and it still writes the stop audit.
            Unsubscribe();

            EfstaFrService.RegisterAudit(AuditEvent.CashRegisterStopped);

            state = State.Stopped;
        }


        public void Setup(DeviceSettings newSettings)
        {
            if (newSettings == null)
            {
                throw new ArgumentNullException(nameof(newSettings));
            }
            LogMethodInfo();
            // Stopping first means no fiscal call can pass CheckState while the settings and the
            // service address are being swapped.
            Stop();

            // A DeviceSettings that is not a CashRegisterSettings makes this cast throw after Stop
            // has already run, which leaves the device stopped.
            var cashRegisterSettings = (CashRegisterSettings)newSettings;
            settings = cashRegisterSettings;
            ConfigService.UpdateEfrAddress(settings.GetHost(), settings.GetPort(), "cash register settings");

            Log.Info($"New settings:{settings.DumpToString()}");
            // Without Autorun the device stays Stopped after Setup until Start is called
            // explicitly.
            if (cashRegisterSettings.Autorun)
            {
                Start();
            }
        }

        public void RemoveDevice()
        {
            LogMethodInfo();

            // Removing the device only stops it. The settings and the service address stay as they
            // were.
            Stop();
        }

        private void CheckState()
        {
            if (state != State.Running)
            {
                throw new DeviceException(EfstaFrResources.DeviceNotInitedError);
            }
        }

        /// <summary>
        /// Resolves the open shift of this register through DeviceId. It throws when no shift is
        /// open, and also when the shift has been open for longer than MaxCafeSessionDuration.
        /// </summary>
        private void CheckDayShiftTimeout()
        {
            var cashRegister = PluginContext.Operations.GetCashRegisterInfoById(DeviceId);
            var cafeSession = PluginContext.Operations.TryGetCafeSessionByCashRegister(cashRegister) ?? throw new DeviceException(EfstaFrResources.CafeSessionIsClosedError);

            // The shift age is measured in local time against the session's OpenTime.
            if (DateTime.Now - cafeSession.OpenTime > MaxCafeSessionDuration)
            {
                throw new DeviceException(EfstaFrResources.TooLongCafeSessionErrorFormat, MaxCafeSessionDuration.TotalHours);
            }
        }
        public CashRegisterResult DoCheque(ChequeTask chequeTask, IViewManager viewManager, IOperationDataContext context)
        {
            LogMethodInfo();
            CheckState();
            // Both guards run before anything reaches the service, so a stopped device or a stale
            // or closed shift never registers a transaction.
            CheckDayShiftTimeout();

            // Tasks that carry prepayment ids are not registered at all. The empty result is
            // returned, and no storage entry is made for the order.
            if (chequeTask.PrepaymentIds.Count != 0)
            {
                Log.Info($"Skip prepays ({string.Join(", ", chequeTask.PrepaymentIds)}) for order #{chequeTask.OrderNumber} ({chequeTask.OrderId}).");
                return GetCashRegisterData();
            }
            var user = PluginContext.Operations.GetUserById(chequeTask.CashierId);
            var order = PluginContext.Operations.TryGetOrderById(chequeTask.OrderId);

            Transaction transaction;
            RootTransactionCompletion completion;

            // When the order can't be found by the task's id, the past order id saved by
            // BeforeDoChequeAction is looked up instead. If no such record exists, orderIdStr is
            // null and new Guid throws.
            if (order == null)
            {
                var orderIdStorageKey = $"{LastOrderIdKey}{chequeTask.OrderId}";
                var orderIdStr = PluginContext.Operations.TryGetCustomData(orderIdStorageKey);
                order = PluginContext.Operations.TryGetOrderById(new Guid(orderIdStr));
            }

            if (!chequeTask.IsRefund)
            {
                Log.Info($"Start of payment for order #{order.Number} ({order.Id}).");
                // A stored record means this order's payment was already registered. A second
                // registration is refused so that only one parent exists for a later refund.
                if (EfstaFrPlugin.DataStorage.TryGetPaymentTransaction(order.Id) != null)
                {
                    Log.Error($"There is stored transaction to payment of order #{order.Number} ({order.Id}).");
                    throw new DeviceException($"There is stored transaction to payment of order #{order.Number} ({order.Id}).");
                }

                transaction = Factory.CreateOrderTransaction(chequeTask, order, user);
                completion = EfstaFrService.Register(transaction);
            }
            else
            {
                Log.Info($"Start of payment return for order #{chequeTask.OrderNumber} ({order.Id}).");

                // A refund needs the parent payment's stored record, because the void transaction
                // is built from its TransactionInfo.
                PaymentTransactionEntityItem transactionItem = EfstaFrPlugin.DataStorage.TryGetPaymentTransaction(order.Id);
                if (transactionItem == null)
                {
                    Log.Error($"There is no stored transaction to return payment of order #{chequeTask.OrderNumber} ({order.Id}).");
                    throw new DeviceException($"There is no stored transaction to return payment of order #{chequeTask.OrderNumber} ({order.Id}).");
                }

                string reason = null;

                if (viewManager != null)
                {
                    // The keyboard is shown again for as long as the reason is blank and the
                    // yes/no popup returns true. A false answer ends the loop, and a blank reason
                    // then cancels the refund.
                    do
                    {
                        reason = viewManager.ShowKeyboard(
                        string.Format(EfstaFrResources.InputPaymentReturnReasonTitleFormat,
                            chequeTask.OrderNumber), "", false, 255, false, false);

                        if (!string.IsNullOrWhiteSpace(reason))
                        {
                            break;
                        }
                    } while (viewManager.ShowYesNoPopup(EfstaFrResources.WarningTitle, EfstaFrResources.InputPaymentReturnReasonCancellationConfirmation));

                    if (string.IsNullOrWhiteSpace(reason))
                    {
                        Log.Warn($"Payment return canceled for order #{chequeTask.OrderNumber} ({chequeTask.OrderId}).");
                        throw new DeviceException(EfstaFrResources.PaymentReturnCanceled, chequeTask.OrderNumber);
                    }
                }
                else
                {
                    // Without a view manager there is no prompt, and the void is registered with a
                    // null reason.
                    Log.Warn($"Payment return reason is not specified for order #{chequeTask.OrderNumber} ({chequeTask.OrderId}).");
                }

                TransactionInfo parentTxInfo = JsonHelper.DeserializeFromJson<TransactionInfo>(transactionItem.TransactionInfo, true);
                transaction = Factory.CreateOrderTransactionVoid(chequeTask, order, user, parentTxInfo, reason);
                completion = EfstaFrService.RegisterVoid(transaction);
            }

            // Storage changes only after this check passes, so a rejected registration leaves the
            // stored payment record as it was.
            EfstaFrService.CheckError(completion.TraC.Result);

            if (!chequeTask.IsRefund)
            {
                // The stored JSON holds both the sent transaction and the service completion. This
                // is the record the refund branch later deserializes as the parent.
                var transactionInfoJson = JsonHelper.SerializeToJson(new TransactionInfo(transaction, completion), true);
                EfstaFrPlugin.DataStorage.CreatePaymentTransaction(order.Id, transactionInfoJson);
            }
            else
            {
                // Removing the record after a successful void lets the order be paid again. A
                // second refund then fails because no stored transaction is found.
                EfstaFrPlugin.DataStorage.RemovePaymentTransaction(order.Id);
            }

            // The bill printer of the order's first section is tried first, with the receipt
            // cheque printer as the fallback. With neither printer available, the cheque is still
            // registered and no receipt is printed.
            var printer = PluginContext.Operations.TryGetBillPrinter(order.GetFirstSectionOrDefault(), true) ?? PluginContext.Operations.TryGetReceiptChequePrinter(true);
            if (printer != null)
            {
                var receiptDocument = PrintDocumentGenerator.GenerateReceiptDocument(transaction, completion, order);
                PrintDocument(printer, receiptDocument, user);
            }

            // В ЭВА доступен только порядковый номер чека в рамках смены.
            int documentNumber = int.Parse(completion.TraC.SimpleReceipt.DocumentNumber, NumberStyles.Integer, CultureInfo.InvariantCulture);
            return new CashRegisterResult(null, null, null, null, documentNumber, documentNumber, null, null, "", "", null);
        }

        public CashRegisterResult GetCashRegisterData()
        {
            LogMethodInfo();

            // клиент при печати сам использует свои квадратные скобки, которые в нашем формате не нужны
            return new CashRegisterResult(null, null, null, "", null, null, null, "", "", "", null);
        }

        /// <summary>
        /// Closes the shift. When no session is passed in, it is resolved from the configured
        /// device id, which then must have a value. If no session is open, the Z report is refused
        /// before anything reaches the service.
        /// </summary>
        public CashRegisterResult DoZReport(ICafeSession cafeSession, ZReportTask task, IUser cashier, IViewManager viewManager)
        {
            LogMethodInfo();
            CheckState();

            ICafeSession session;
            ICashRegisterInfo cashRegister;

            if (cafeSession == null)
            {
                // Used when the caller passes no session. This path uses settings.DeviceId,
                // whereas CheckDayShiftTimeout uses the DeviceId property.
                cashRegister = PluginContext.Operations.GetCashRegisterInfoById(settings.DeviceId.Value);
                session = PluginContext.Operations.TryGetCafeSessionByCashRegister(cashRegister) ?? throw new DeviceException(EfstaFrResources.CafeSessionIsClosedError);
            }
            else
            {
                session = cafeSession;
                cashRegister = cafeSession.CashRegister;
            }

            Document document;
            try
            {
                // The markup is fetched before the close transaction is registered. A missing Z
                // report template therefore aborts the call before anything reaches the service.
                document = PluginContext.Operations.GetReportMarkupById("Z_REPORT", cashRegister);
            }
            catch (Exception e)
            {
                Log.Error("Cannot get Z-report markup.", e);
                throw;
            }

            var transaction = Factory.CreateCafeSessionClosedTransaction(cashier);
            var completion = EfstaFrService.Register(transaction);

            EfstaFrService.CheckError(completion.TraC.Result);

            // The audit records the closed shift's number and its formatted opening time, and it
            // is written only after the service has accepted the close.
            EfstaFrService.RegisterAudit(AuditEvent.CafeSessionClosed, cashier, session.Number, session.OpenTime.ToCustomString());

            // Printing reports a failure only through the PrinterUnavailable audit inside
            // PrintDocument. The shift stays closed even if the report does not print.
            PrintDocument(PluginContext.Operations.GetReportPrinter(), document, cashier);

            return GetCashRegisterData();
        }

        public CashRegisterStatus GetCashRegisterStatus(GetCashRegisterStatusTask task)
        {
            LogMethodInfo();
            // Returns a default status object without querying the device.
            return new CashRegisterStatus();
        }

        public CashRegisterResult DoXReport(XReportTask task, IUser cashier, IViewManager viewManager)
        {
            LogMethodInfo();

            // The X report registers nothing with the service. It only prints the host's markup
            // for this register.
            CheckState();

            var cashRegister = PluginContext.Operations.GetCashRegisterInfoById(DeviceId);
            Document document;
            try
            {
                document = PluginContext.Operations.GetReportMarkupById("X_REPORT", cashRegister);
            }
            catch (Exception e)
            {
                Log.Error("Cannot get X-report markup.", e);
                throw;
            }

            PrintDocument(PluginContext.Operations.GetReportPrinter(), document, cashier);

            return GetCashRegisterData();
        }        

        [PublicAPI]
        public CashRegisterResult PrintText(PrintTextTask task, IUser cashier)
        {
            throw new NotSupportedException();
        }


        public CashRegisterResult DoOpenSession(OpenSessionTask task, IUser cashier, IViewManager viewManager)
        {
            LogMethodInfo();

            CheckState();

            // Opening a shift is registered with the service. No CheckDayShiftTimeout runs here,
            // because no shift is expected to be open yet.
            var transaction = Factory.CreateCafeSessionOpenedTransaction(cashier);
            var completion = EfstaFrService.Register(transaction);

            EfstaFrService.CheckError(completion.TraC.Result);

            return GetCashRegisterData();
        }

        public CashRegisterResult DoPayIn(PayInTask task, IUser cashier, IViewManager viewManager)
        {
            LogMethodInfo();

            // Pay-ins are not sent to the fiscal service, and unlike the fiscal calls they do not
            // pass CheckState.
            return GetCashRegisterData();
        }

        public CashRegisterResult DoPayOut(PayOutTask task, IUser cashier, IViewManager viewManager)
        {
            LogMethodInfo();

            return GetCashRegisterData();
        }

        public void OpenDrawer(IUser cashier, IViewManager viewManager)
        {
            LogMethodInfo();

            var printer = PluginContext.Operations.TryGetReceiptChequePrinter(true);
            if (printer != null)
            {
                // A document whose only markup is a "pulse" element is sent to the receipt
                // printer. When no such printer is found, nothing happens and nothing is logged.
                var document = new Document
                {
                    Markup = new System.Xml.Linq.XElement("pulse")
                };
                PluginContext.Operations.Print(printer, document);
                PluginContext.Log.InfoFormat($"{cashier.Name} open drawer.");
            }
        }

        public bool IsDrawerOpened()
        {
            throw new NotSupportedException();
        }

        [PublicAPI]
        public QueryInfoResult GetQueryInfo()
        {
            LogMethodInfo();
            return new QueryInfoResult(new List<SupportedCommand>(), false);
        }


        [PublicAPI]
        public DirectIoResult DirectIo(DirectIoTask task, IUser cashier)
        {
            throw new NotSupportedException();
        }

        public CheckFfd12MarkingResult CheckFfd12Marking(CheckFfd12MarkingTask task)
        {
            throw new NotSupportedException();
        }

        [PublicAPI]
        public CashRegisterResult DoBillCheque(BillTask billTask, IViewManager viewManager)
        {
            throw new NotSupportedException();
        }

        public void CustomerDisplayIdle(TimeSpan timeToIdle)
        {
            throw new NotSupportedException();
        }

        public void CustomerDisplayText(CustomerDisplayTextTask task)
        {
            throw new NotSupportedException();
        }

        public CashRegisterDriverParameters GetCashRegisterDriverParameters()
        {
            LogMethodInfo();
            // Every font width is 40 characters, and text, barcode, logo and QR printing are all
            // reported as unavailable. Prepayment cheques are printed non-fiscally, while DoCheque
            // returns without registering tasks that carry prepayment ids.
            return new CashRegisterDriverParameters()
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
                PrintNonFiscalPrepayCheque = true,
            };
        }

        /// <summary>
        /// Static so the reports and DoCheque share it. A failed print does not throw; it is only
        /// logged and audited as PrinterUnavailable against the given cashier.
        /// </summary>
        public static void PrintDocument(IPrinterQueueRef printer, Document document, IUser cashier)
        {
            Log.Info($"Start {nameof(PrintDocument)}");
            bool success = PluginContext.Operations.Print(printer, document);
            Log.Info($"result = {success}");
            if (!success)
            {
                EfstaFrService.RegisterAudit(AuditEvent.PrinterUnavailable, cashier);
            }
            Log.Info($"End {nameof(PrintDocument)}");
        }

        /// <summary>
        /// Errors from disposal are caught and, apart from RemotingException, logged, so Start and
        /// Stop can continue past a failing dispose.
        /// </summary>
        private void Unsubscribe()
        {
            try
            {
                resources?.Dispose();
            }
            catch (System.Runtime.Remoting.RemotingException)
            {
                // The object might be already dead almost the same time
                // It's weird case, but we must be armored
            }
            catch (Exception e)
            {
                PluginContext.Log.Error("Unexpected exception.", e);
            }
        }
    }
}
