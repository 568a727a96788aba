/*
 * Implements a cash register device that registers fiscal transactions with an external EFR
 * service rather than driving fiscal hardware. Setup, Start and Stop move a private state through
 * Stopped, Starting and Running, and the session, report and cheque operations refuse to run
 * unless that state is Running. Sales and refunds go from DoCheque into DoFiscalCheque or
 * DoRefund. Each of these builds a transaction with the transaction factory, registers it with the
 * API service, checks its result and generates a receipt document that DoCheque may then print. A
 * sale stores its transaction and document under the order id, and a refund needs that stored
 * record and removes it once the void is registered.
 */
namespace Brarovo.Front.Api.EfstaFr.Service.CashRegister
{
    using System;
    using System.Runtime.Remoting;

    using Microsoft.Extensions.DependencyInjection;

    using Brarovo.Front.Api.Data.Device;
    using Brarovo.Front.Api.Data.Device.Results;
    using Brarovo.Front.Api.Data.Device.Settings;
    using Brarovo.Front.Api.Data.Device.Tasks;
    using Brarovo.Front.Api.Data.Common;
    using Brarovo.Front.Api.Data.Orders;
    using Brarovo.Front.Api.Data.Organization;
    using Brarovo.Front.Api.Data.Print;
    using Brarovo.Front.Api.Data.Security;
    using Brarovo.Front.Api.Devices;
    using Brarovo.Front.Api.EfstaFr.Extension;
    using Brarovo.Front.Api.EfstaFr.Interfaces;
    using Brarovo.Front.Api.EfstaFr.Models;
    using Brarovo.Front.Api.EfstaFr.Service.CashRegisterFactories;
    using Brarovo.Front.Api.EfstaFr.Service.Project;
    using Brarovo.Front.Api.EfstaFr.Service.Project.EfstaFrProtocol;
    using Brarovo.Front.Api.EfstaFr.Service.Project.Helpers;
    using Brarovo.Front.Api.UI;
    using System.Xml.Linq;
    using Brarovo.Front.Api.EfstaFr.Resources;
    using Newtonsoft.Json;
    using Brarovo.Front.Api.EfstaFr.LocalStorage;
    using Brarovo.Front.Api.Exceptions;
    using System.Collections.Generic;
    using System.Runtime.CompilerServices;

    public sealed class EfstaFrCashRegister : ICashRegister
    {
        /// <summary>
        /// Disposed only through Unsubscribe, which Start and Stop both call.
        /// </summary>
        private readonly IDisposable resources;

        #region Constants & static fields

        public const string PluginPin = "PLUGIN_USER_PIN"; // Pin of dummy user who does tasks from plugin

        /// <summary>
        /// Prefix of a custom data key. DoCheque appends an order id to it and reads back a
        /// replacement order id when the order itself cannot be found.
        /// </summary>
        public const string LastOrderIdKey = "LastOrderId_";

        /// <summary>
        /// Limit checked by CheckDayShiftTimeout. A cafe session open longer than one day blocks
        /// cheques until a Z report closes it.
        /// </summary>
        private static readonly TimeSpan MaxCafeSessionDuration = TimeSpan.FromDays(1);

        #endregion

        #region Injected services

        private readonly IPrintFiscalChequeButton _printFiscalChequeButton;

        private readonly ICachedAPIRequestService _cachedAPIRequestService;

        private readonly IPluginContextWrapper _pluginContextWrapper;

        private readonly ITransactionFactory _transactionFactory;

        private readonly IPrintDocumentGenerator _printDocumentGenerator;

        private readonly IExternalOperation _externalOperation;

        private readonly IEfstaAPIService _efstaAPIService;

        private readonly ISettingsHelpers _settingsHelpers;

        private readonly ICashierManager _cashierManager;

        private readonly IConfigService _configService;

        private readonly IPrintDocument _print;

        private readonly IStorage _storage;

        private readonly ILog _log;

        #endregion


        /// <summary>
        /// Registers a session-opened transaction for the cashier and passes the transaction's
        /// result to CheckError before returning the empty result. Nothing is printed here.
        /// </summary>
        public CashRegisterResult DoOpenSession(OpenSessionTask task, IUser cashier, IViewManager viewManager = null)
        {
            LogMethodInfo();
            CheckState();

            var cafeSessionOpenedTransaction = _transactionFactory.CreateCafeSessionOpenedTransaction(cashier);

            var efrRootTransactionCompletion = _efstaAPIService.Register(cafeSessionOpenedTransaction);

            _efstaAPIService.CheckError(efrRootTransactionCompletion.TraC.Result);

            return GetCashRegisterData();
        }

        /// <summary>
        /// Only logs and returns the empty result. No fiscal transaction is registered and the
        /// state is not checked.
        /// </summary>
        public CashRegisterResult DoPayIn(PayInTask task, IUser cashier, IViewManager viewManager = null)
        {
            LogMethodInfo();

            return GetCashRegisterData();
        }

        /// <summary>
        /// Same as DoPayIn: it logs and returns the empty result without registering anything.
        /// </summary>
        public CashRegisterResult DoPayOut(PayOutTask task, IUser cashier, IViewManager viewManager = null)
        {
            LogMethodInfo();

            return GetCashRegisterData();
        }

        /// <summary>
        /// Prints the X report markup for this device's cash register to the report printer. No
        /// fiscal transaction is registered for an X report.
        /// </summary>
        public CashRegisterResult DoXReport(XReportTask task, IUser cashier, IViewManager viewManager = null)
        {
            LogMethodInfo();

            CheckState();

            var cashRegisterInfo = PluginContext.Operations.GetCashRegisterInfoById(DeviceId);

            Document reportDocument;
            try
            {
                // A failure to build the markup is logged and rethrown, so nothing is printed.
                reportDocument = PluginContext.Operations.GetReportMarkupById("X_REPORT", cashRegisterInfo);
            }
            catch (Exception ex)
            {
                Log.Error("Cannot get X-report markup.", ex);
                throw;
            }

            _print.Print(PluginContext.Operations.GetReportPrinter(), reportDocument, cashier);

            return GetCashRegisterData();
        }

        /// <summary>
        /// Closes the fiscal day in a fixed order. It fetches the report markup, registers the
        /// session-closed transaction and checks its result, records the audit event, and only then
        /// prints.
        /// </summary>
        public CashRegisterResult DoZReport(ICafeSession cafeSession, ZReportTask task, IUser cashier, IViewManager viewManager = null)
        {
            LogMethodInfo();

            CheckState();

            ICashRegisterInfo cashRegisterInfo;
            ICafeSession session;
            // With no session passed in, the open session is looked up for the device id from the
            // settings. If no session is open, the method throws before anything is registered.
            if (cafeSession == null)
            {
                cashRegisterInfo = PluginContext.Operations.GetCashRegisterInfoById(_settingsHelpers.DeviceId);
                session = PluginContext.Operations.TryGetCafeSessionByCashRegister(cashRegisterInfo) ?? throw new DeviceException(EfstaFrResources.CafeSessionIsClosedError);
            }
            else
            {
                session = cafeSession;
                cashRegisterInfo = cafeSession.CashRegister;
            }

            Document reportDocument;
            try
            {
                // The markup is fetched before the closing transaction. A markup failure therefore
                // leaves the session-closed transaction unregistered.
                reportDocument = PluginContext.Operations.GetReportMarkupById("Z_REPORT", cashRegisterInfo);
            }
            catch (Exception ex)
            {
                Log.Error("Cannot get Z-report markup.", ex);
                throw;
            }

            var cafeSessionClosedTransaction = _transactionFactory.CreateCafeSessionClosedTransaction(cashier);

            var efrRootTransactionCompletion = _efstaAPIService.Register(cafeSessionClosedTransaction);

            _efstaAPIService.CheckError(efrRootTransactionCompletion.TraC.Result);

            // The audit entry carries the session number and its open time, formatted by
            // ToCustomString.
            _cachedAPIRequestService.RegisterAudit(AuditEvent.CafeSessionClosed, cashier, session.Number, session.OpenTime.ToCustomString());

            _print.Print(PluginContext.Operations.GetReportPrinter(), reportDocument, cashier);

            return GetCashRegisterData();
        }

        public Guid DeviceId { get; }

        private State state = State.Stopped;

        public string DeviceName => EfstaFrResources.CashRegisterName;

        /// <summary>
        /// Authenticates with the fixed plugin PIN and returns the resulting credentials.
        /// </summary>
        public static ICredentials GetCredentials(IOperationService os)
        {
            return os.AuthenticateByPin(PluginPin);
        }

        /// <summary>
        /// CallerMemberName fills in the caller's name. For example, a call from DoXReport logs
        /// "EfstaFrCashRegister.DoXReport".
        /// </summary>
        private static void LogMethodInfo([CallerMemberName] string methodName = null)
        {
            Log.Info($"{nameof(EfstaFrCashRegister)}.{methodName}");
        }

        /// <summary>
        /// Resolves every service with GetRequiredService, which throws if one is not registered.
        /// It then pushes the configured host and port to the config service, so the EFR address is
        /// set before any operation runs.
        /// </summary>
        public EfstaFrCashRegister(Guid deviceId, CashRegisterSettings settings, IServiceProvider serviceProvider)
        {
            if (settings == null)
            {
                throw new ArgumentNullException(nameof(settings));
            }

            _cachedAPIRequestService = serviceProvider.GetRequiredService<ICachedAPIRequestService>();
            _printFiscalChequeButton = serviceProvider.GetRequiredService<IPrintFiscalChequeButton>();
            _pluginContextWrapper = serviceProvider.GetRequiredService<IPluginContextWrapper>();
            _transactionFactory = serviceProvider.GetRequiredService<ITransactionFactory>();
            _printDocumentGenerator = serviceProvider.GetRequiredService<IPrintDocumentGenerator>();
            _externalOperation = serviceProvider.GetRequiredService<IExternalOperation>();
            _efstaAPIService = serviceProvider.GetRequiredService<IEfstaAPIService>();
            _settingsHelpers = serviceProvider.GetRequiredService<ISettingsHelpers>();
            _cashierManager = serviceProvider.GetRequiredService<ICashierManager>();
            _configService = serviceProvider.GetRequiredService<IConfigService>();
            _print = serviceProvider.GetRequiredService<IPrintDocument>();
            _storage = serviceProvider.GetRequiredService<IStorage>();
            _log = _pluginContextWrapper.Log;

            // Port is a nested nullable value, and it is read through both Value properties and
            // cast to int.
            _configService.UpdateEfrAddress(_settingsHelpers.Host.Value, (int)_settingsHelpers.Port.Value.Value, source: "cash register settings");

            DeviceId = deviceId;
        }

        /// <summary>
        /// Disposes the resources field without ever throwing. A RemotingException is ignored
        /// silently and any other exception is only logged, so Start and Stop always go on past
        /// this call.
        /// </summary>
        private void Unsubscribe()
        {
            try
            {
                resources?.Dispose();
            }
            catch (RemotingException)
            {
            }
            catch (Exception ex)
            {
                PluginContext.Log.Error("Unexpected exception.", ex);
            }
        }

        /// <summary>
        /// Runs a sale or refund cheque after three gates: the device must be Running, a cafe
        /// session must be open, and that session must be no older than one day. Fiscal
        /// registration happens first. The receipt is printed only afterwards, and only if
        /// NeedToPrintReceipt says so.
        /// </summary>
        public CashRegisterResult DoCheque(ChequeTask chequeTask, IViewManager viewManager, IOperationDataContext context, IOperationService operationService)
        {
            LogMethodInfo();

            CheckState();

            CheckDayShiftTimeout();

            // Any task carrying prepayment ids is logged and answered with the empty result.
            // Neither a sale nor a refund is registered for it.
            if (chequeTask.PrepaymentIds.Count > 0)
            {
                Log.Info($"Skip prepays ({string.Join(", ", chequeTask.PrepaymentIds)}) for order #{chequeTask.OrderNumber} ({chequeTask.OrderId}).");

                return GetCashRegisterData();
            }

            var cashier = PluginContext.Operations.GetUserById(chequeTask.CashierId);

            var order = PluginContext.Operations.TryGetOrderById(chequeTask.OrderId);
            // If the order id is unknown, the custom data stored under LastOrderIdKey plus that id
            // is parsed as a Guid and used to look up the order instead.
            if (order == null)
            {
                string lastOrderIdStr = PluginContext.Operations.TryGetCustomData($"{LastOrderIdKey}{chequeTask.OrderId}");
                order = PluginContext.Operations.TryGetOrderById(new Guid(lastOrderIdStr));
            }

            CashRegisterResult result;
            Document document;
            if (!chequeTask.IsRefund)
            {
                result = DoFiscalCheque(chequeTask, cashier, order, out document);
            }
            else
            {
                result = DoRefund(chequeTask, viewManager, cashier, order, out document);
            }

            if (NeedToPrintReceipt(viewManager))
            {
                PrintReceipt(cashier, order, document);
            }

            return result;
        }

        /// <summary>
        /// If the popup setting is on, the OK/Cancel answer is written into the print button's
        /// state. Any exception from showing the popup is logged at debug level and swallowed. The
        /// return value is always the button's PrintFiscalCheque flag, so with the popup off the
        /// button's current state decides.
        /// </summary>
        private bool NeedToPrintReceipt(IViewManager viewManager)
        {
            try
            {
                if (_settingsHelpers.PrintReceiptPopup.Value)
                {
                    _printFiscalChequeButton.SetButtonState(viewManager.ShowOkCancelPopup(
                        EfstaFrResources.PrintReceiptPopupDialogTitle,
                        EfstaFrResources.PrintDialogMessage
                    ));
                }
            }
            catch (Exception ex)
            {
                PluginContext.Log.DebugError("Error", ex);
            }

            return _printFiscalChequeButton.PrintFiscalCheque;
        }

        /// <summary>
        /// Prefers the bill printer for the order's first section and falls back to the receipt
        /// cheque printer. If neither exists, nothing is printed and no error is raised.
        /// </summary>
        private void PrintReceipt(IUser cashier, IOrder order, Document document)
        {
            var printerPipe = PluginContext.Operations.TryGetBillPrinter(order.GetFirstSectionOrDefault(), true) ?? PluginContext.Operations.TryGetReceiptChequePrinter(true);
            if (printerPipe != null)
            {
                _print.Print(printerPipe, document, cashier);
            }
        }

        /// <summary>
        /// Throws unless Start has completed. Both Stopped and Starting are rejected.
        /// </summary>
        private void CheckState()
        {
            if (state != State.Running)
            {
                throw new DeviceException(EfstaFrResources.DeviceNotInitedError);
            }
        }

        /// <summary>
        /// Example: a session opened 25 hours ago exceeds the one-day limit, so the error reports
        /// 24 hours.
        /// </summary>
        private void CheckDayShiftTimeout()
        {
            var cashRegisterInfo = PluginContext.Operations.GetCashRegisterInfoById(DeviceId);

            var cafeSession = PluginContext.Operations.TryGetCafeSessionByCashRegister(cashRegisterInfo) ?? throw new DeviceException(EfstaFrResources.CafeSessionIsClosedError);

            if (DateTime.Now - cafeSession.OpenTime > MaxCafeSessionDuration)
            {
                throw new DeviceException(EfstaFrResources.TooLongCafeSessionErrorFormat, MaxCafeSessionDuration.TotalHours);
            }
        }


        /// <summary>
        /// Refuses to register a sale if a payment transaction is already stored for the order,
        /// which keeps one stored sale per order.
        /// </summary>
        private CashRegisterResult DoFiscalCheque(ChequeTask chequeTask, IUser cashier, IOrder order, out Document document)
        {
            Log.Info($"Start of payment for order #{order.Number} ({order.Id}).");

            var storedPayment = _cashierManager.TryGetPaymentTransaction(order.Id);

            if (storedPayment != null)
            {
                Log.Error($"There is stored transaction to payment of order #{order.Number} ({order.Id}).");
                throw new DeviceException($"There is stored transaction to payment of order #{order.Number} ({order.Id}).");
            }

            var transaction = _transactionFactory.CreateOrderTransaction(chequeTask, order, cashier);

            var efrRootTransactionCompletion = _efstaAPIService.Register(transaction);

            _efstaAPIService.CheckError(efrRootTransactionCompletion.TraC.Result);
            // The transaction and the service's completion are kept together as JSON. DoRefund
            // later parses that JSON back into a TransactionInfo to build the void.
            ExtensionJson.TrySerializeToJson(new TransactionInfo(transaction, efrRootTransactionCompletion), out string transactionInfoJson, out string _);

            document = _printDocumentGenerator.GenerateReceiptDocument(transaction, efrRootTransactionCompletion, order);
            string documentJson = JsonConvert.SerializeObject(document);

            // Saved only after CheckError has run on the result, so the sale's JSON and the
            // receipt document's JSON are stored after registration.
            _cashierManager.SaveTransaction(order.Id, transactionInfoJson, documentJson);

            // The receipt's document number string becomes the result's document and sale numbers.
            return GetCashRegisterData(efrRootTransactionCompletion.TraC.SimpleReceipt.DocumentNumber);
        }

        /// <summary>
        /// Needs the stored sale record for the order and throws if there is none. After the void
        /// is registered and checked, the record is removed, so a second refund of the same order
        /// fails.
        /// </summary>
        private CashRegisterResult DoRefund(ChequeTask chequeTask, IViewManager viewManager, IUser cashier, IOrder order, out Document document)
        {
            Log.Info($"Start of payment return for order #{chequeTask.OrderNumber} ({order.Id}).");

            var paymentTransaction = _cashierManager.TryGetPaymentTransaction(order.Id);

            if (paymentTransaction == null)
            {
                Log.Error($"There is no stored transaction to return payment of order #{chequeTask.OrderNumber} ({order.Id}).");
                throw new DeviceException($"There is no stored transaction to return payment of order #{chequeTask.OrderNumber} ({order.Id}).");
            }

            string refundReason = null;
            if (viewManager != null)
            {
                // The keyboard is shown repeatedly. A non-blank reason ends the loop. After a
                // blank entry, the loop repeats only while the yes/no popup returns true.
                do
                {
                    refundReason = viewManager.ShowKeyboard(
                        title: string.Format(EfstaFrResources.InputPaymentReturnReasonTitleFormat, chequeTask.OrderNumber),
                        editedValue: "",
                        isNumPadKeyboard: false,
                        maxLenght: 255,
                        isPasswordKeyboard: false,
                        showSwitchKeyboardButton: false);

                    if (!string.IsNullOrWhiteSpace(refundReason))
                    {
                        break;
                    }
                }
                while (viewManager.ShowYesNoPopup(
                    EfstaFrResources.WarningTitle,
                    EfstaFrResources.InputPaymentReturnReasonCancellationConfirmation));

                // A blank reason after the loop cancels the refund with an exception, before any
                // void is registered.
                if (string.IsNullOrWhiteSpace(refundReason))
                {
                    Log.Warn($"Payment return canceled for order #{chequeTask.OrderNumber} ({chequeTask.OrderId}).");
                    throw new DeviceException(EfstaFrResources.PaymentReturnCanceled, chequeTask.OrderNumber);
                }
            }
            else
            {
                Log.Warn($"Payment return reason is not specified for order #{chequeTask.OrderNumber} ({chequeTask.OrderId}).");
            }

            ExtensionJson.TryParseJson(paymentTransaction.TransactionInfo, out TransactionInfo transactionInfo, out string _);
            var transaction = _transactionFactory.CreateOrderTransactionVoid(chequeTask, cashier, transactionInfo, refundReason);
            var efrRootTransactionCompletion = _efstaAPIService.RegisterVoid(transaction);
            _efstaAPIService.CheckError(efrRootTransactionCompletion.TraC.Result);

            // Removal happens only after CheckError on the void's result.
            _storage.RemovePaymentTransaction(order.Id);

            document = _printDocumentGenerator.GenerateReceiptDocument(transaction, efrRootTransactionCompletion, order);

            return GetCashRegisterData(efrRootTransactionCompletion.TraC.SimpleReceipt.DocumentNumber);
        }

        /// <summary>
        /// Returns a result whose constructor arguments are all null or empty strings. Operations
        /// that register a transaction fill in numbers through the overload below.
        /// </summary>
        public CashRegisterResult GetCashRegisterData()
        {
            LogMethodInfo();

            return new CashRegisterResult(null, null, null, "", null, null, null, "", "", "", null);
        }

        /// <summary>
        /// Parses with the invariant culture and integer style, which allows surrounding whitespace
        /// and a leading sign. For example, " 42" sets both DocumentNumber and SaleNumber to 42. A
        /// non-numeric string or a value outside the int range makes int.Parse throw.
        /// </summary>
        internal CashRegisterResult GetCashRegisterData(string documentNumberStr)
        {
            var result = GetCashRegisterData();

            int documentNumber = int.Parse(documentNumberStr, System.Globalization.NumberStyles.Integer, System.Globalization.CultureInfo.InvariantCulture);
            result.DocumentNumber = documentNumber;
            result.SaleNumber = documentNumber;

            return result;
        }

        /// <summary>
        /// Declares no text, barcode, logo or QR printing and no bill tasks, which matches the
        /// methods below that throw NotSupportedException. All three font widths are 40 characters.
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

        public CashRegisterStatus GetCashRegisterStatus(GetCashRegisterStatusTask task)
        {
            LogMethodInfo();

            return new CashRegisterStatus();
        }

        /// <summary>
        /// Maps the current state to a localized status comment. Any state other than the three
        /// listed keeps an empty comment.
        /// </summary>
        public DeviceInfo GetDeviceInfo()
        {
            LogMethodInfo();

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

            return new DeviceInfo()
            {
                State = state,
                Comment = comment,
                Settings = _settingsHelpers.DeviceSettings
            };
        }

        /// <summary>
        /// These operations are declared unsupported and always throw.
        /// </summary>
        public CashRegisterResult PrintText(PrintTextTask task, IUser cashier, IViewManager viewManager = null)
        {
            throw new NotSupportedException();
        }

        public bool IsDrawerOpened()
        {
            throw new NotSupportedException();
        }

        /// <summary>
        /// Reports an empty list of supported commands.
        /// </summary>
        public QueryInfoResult GetQueryInfo()
        {
            LogMethodInfo();

            return new QueryInfoResult(new List<SupportedCommand>(), false);
        }

        public DirectIoResult DirectIo(DirectIoTask task, IUser cashier, IViewManager viewManager = null)
        {
            throw new NotSupportedException();
        }

        public CheckFfd12MarkingResult CheckFfd12Marking(CheckFfd12MarkingTask task)
        {
            throw new NotSupportedException();
        }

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

        /// <summary>
        /// Sends a document whose markup is a single "pulse" element to the receipt cheque printer.
        /// If there is no such printer, nothing is sent and nothing is logged.
        /// </summary>
        public void OpenDrawer(IUser cashier, IViewManager viewManager)
        {
            LogMethodInfo();

            var printerPipe = PluginContext.Operations.TryGetReceiptChequePrinter(true);

            if (printerPipe != null)
            {
                var document = new Document
                {
                    Markup = new XElement("pulse")
                };
                PluginContext.Operations.Print(printerPipe, document, false);

                PluginContext.Log.InfoFormat($"{cashier.Name} open drawer.");
            }
        }

        /// <summary>
        /// Removing the device only stops it. The same audit event is recorded as for a normal
        /// stop.
        /// </summary>
        public void RemoveDevice()
        {
            LogMethodInfo();

            Stop();
        }

        /// <summary>
        /// Always stops the device first, then applies the new settings and pushes the updated EFR
        /// address. It starts the device again only when Autorun is set, so otherwise the register
        /// stays Stopped until Start is called.
        /// </summary>
        public void Setup(DeviceSettings newSettings)
        {
            if (newSettings == null)
            {
                throw new ArgumentNullException(nameof(newSettings));
            }

            LogMethodInfo();

            Stop();

            _settingsHelpers.Update(newSettings);

            _configService.UpdateEfrAddress(_settingsHelpers.Host.Value, (int)_settingsHelpers.Port.Value.Value, source: "cash register settings");

            if (newSettings.Autorun)
            {
                Start();
            }
        }

        /// <summary>
        /// State is Starting while the POS details are logged and Unsubscribe runs. On any
        /// exception there, Stop resets the state to Stopped and the exception is rethrown.
        /// Otherwise the start is audited and the state becomes Running.
        /// </summary>
        public void Start()
        {
            LogMethodInfo();

            state = State.Starting;

            try
            {
                Log.Info("PosInfo:" + GetPosInfoStr(DeviceId));
                Unsubscribe();
            }
            catch (Exception)
            {
                Stop();
                throw;
            }

            _cachedAPIRequestService.RegisterAudit(AuditEvent.CashRegisterStarted);

            state = State.Running;
        }

        /// <summary>
        /// Builds a multi-line block of restaurant, terminal and cash register details for the log.
        /// The null-conditional operators make a missing detailed address or cash register info
        /// print as empty text.
        /// </summary>
        private string GetPosInfoStr(Guid deviceId)
        {
            ITerminal terminal = RestaurantHelpers.CurrentTerminal;

            var cashRegisterInfo = PluginContext.Operations.TryGetCashRegisterInfoById(deviceId);

            return Environment.NewLine
                            + "************************************************************"
                            + Environment.NewLine
                            + "CompanyName          " + RestaurantHelpers.GetCompanyName()
                             + Environment.NewLine
                            + "Country              " + RestaurantHelpers.CurrentRestaurant.LegalAddressDetailed?.Country
                             + Environment.NewLine
                            + "TaxId                " + RestaurantHelpers.CurrentRestaurant.TaxId
                             + Environment.NewLine
                            + "Code_NAF/APE         " + RestaurantHelpers.CurrentRestaurant.AccountingReasonCode
                             + Environment.NewLine
                            + "TL                   " + RestaurantHelpers.TransactionLocation
                             + Environment.NewLine
                            + "Address              " + RestaurantHelpers.CurrentRestaurant.LegalAddress
                             + Environment.NewLine
                            + "Postcode             " + RestaurantHelpers.CurrentRestaurant.LegalAddressDetailed?.ZipCode
                             + Environment.NewLine
                            + "City                 " + RestaurantHelpers.CurrentRestaurant.LegalAddressDetailed?.City
                             + Environment.NewLine
                            + "Number_SIRET         " + RestaurantHelpers.CurrentRestaurant.RegistrationNumber
                             + Environment.NewLine
                            + "TT                   " + RestaurantHelpers.TransactionTerminal
                             + Environment.NewLine
                            + "Version              " + _configService.Config.LastAppVersion
                             + Environment.NewLine
                            + $"CashRegisterId       {deviceId}"
                             + Environment.NewLine
                            + "CashRegisterName     " + cashRegisterInfo?.Name
                             + Environment.NewLine
                            + $"CashRegisterNumber   {cashRegisterInfo?.Number}"
                             + Environment.NewLine
                            + $"TerminalId           {terminal.Id}"
                             + Environment.NewLine
                            + "DepartmentCode       " + RestaurantHelpers.CurrentRestaurant.DepartmentCode
                             + Environment.NewLine
                            + "TerminalName         " + terminal.Name
                             + Environment.NewLine
                            + "************************************************************";
        }

        /// <summary>
        /// Disposes resources through Unsubscribe, audits the stop and sets the state to Stopped.
        /// Operations that call CheckState then reject work until Start runs again.
        /// </summary>
        public void Stop()
        {
            LogMethodInfo();

            Unsubscribe();

            _cachedAPIRequestService.RegisterAudit(AuditEvent.CashRegisterStopped);

            state = State.Stopped;
        }
    }
}
