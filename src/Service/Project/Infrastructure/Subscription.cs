/*
 * Wires the plugin into the host application while it runs. Start registers the cash register
 * factory, cheque processor, document handler, menu and order-screen buttons, plus subscriptions
 * to user, restaurant, terminal, order and culture changes, collecting every returned handle in
 * one composite so Stop disposes them together. User changes become logout and logon audit
 * records, and restaurant or terminal property changes reconfigure the cached request service and
 * record an audit. The main terminal registers two external operations for payment transactions;
 * any other terminal instead sends transactions found in the old local store and then clears that
 * store.
 */
using JetBrains.Annotations;
using System;
using System.Reactive;
using System.Reactive.Disposables;
using System.Reactive.Linq;
using System.Threading;
using Brarovo.Front.Api.Data.Orders;
using Brarovo.Front.Api.Data.Organization;
using Brarovo.Front.Api.Data.Payments;
using Brarovo.Front.Api.Data.Print;
using Brarovo.Front.Api.Data.Security;
using Brarovo.Front.Api.Devices;
using Brarovo.Front.Api.EfstaFr.LocalStorage;
using Brarovo.Front.Api.EfstaFr.LocalStorage.Old;
using System.Linq;
using System.Reactive.Concurrency;
using System.Windows;
using Brarovo.Front.Api.Data.Device;
using Brarovo.Front.Api.EfstaFr.Interfaces;
using Brarovo.Front.Api.UI;
using System.Globalization;
using Brarovo.Front.Api.EfstaFr.Extension;
using Brarovo.Front.Api.EfstaFr.Service.Project.EfstaFrProtocol;
using Brarovo.Front.Api.EfstaFr.Service.Project.Helpers;
using Brarovo.Front.Api.EfstaFr.Service.EfstServices;
using Brarovo.Front.Api.EfstaFr.Resources;
using Brarovo.Front.Api.EfstaFr.Service.Project;

namespace Brarovo.Front.Api.EfstaFr.Service.Project.Infrastructure
{
    internal sealed class Subscription : IHostedService
    {
        /// <summary>
        /// Holds every registration made in Subscribe; once disposed in Stop, later Adds dispose
        /// their item at once, so Start cannot usefully run again on the same instance.
        /// </summary>
        private readonly CompositeDisposable _subscriptions;
        private readonly IPluginContextWrapper _pluginContext;

        #region Private Fields

        //Services
        private readonly ICashRegisterFactory cashRegisterFactory;
        private readonly IExternalOperation externalOperation;
        private readonly IChequeTaskProcessor chequeTaskProcessor;
        private readonly IOrderHelpers orderHelpers;
        private readonly IAboutViewer aboutViewer;
        private readonly ICachedAPIRequestService cachedAPIRequestService;
        private readonly IBtnHelpers btnHelpers;
        private readonly IPrintFiscalChequeButton printFiscalChequeButton;

        #endregion

        #region Private Properties

        /// <summary>
        /// Queried on each read, not cached, so the main-terminal and culture checks see the
        /// current settings.
        /// </summary>
        private IHostTerminalSettings HostTerminal => _pluginContext.Operation.GetHostTerminalSettings();


        #endregion

        #region Constructors

        public Subscription(
            IPluginContextWrapper pluginContext,
            ICashRegisterFactory cashRegisterFactory,
            IExternalOperation externalOperation,
            IChequeTaskProcessor chequeTaskProcessor,
            IOrderHelpers orderHelpers,
            IAboutViewer aboutViewer,
            ICachedAPIRequestService cachedAPIRequestService,
            IBtnHelpers btnHelpers,
            IPrintFiscalChequeButton printFiscalChequeButton
        )
        {
            this.cashRegisterFactory = cashRegisterFactory;
            this.externalOperation = externalOperation;
            this.chequeTaskProcessor = chequeTaskProcessor;
            this.orderHelpers = orderHelpers;
            this.aboutViewer = aboutViewer;
            this.cachedAPIRequestService = cachedAPIRequestService;
            this.btnHelpers = btnHelpers;
            this.printFiscalChequeButton = printFiscalChequeButton;
            _subscriptions = new CompositeDisposable();
            _pluginContext = pluginContext;
        }

        #endregion

        #region Public methods

        public void Start()
        {
            Subscribe();
        }

        public void Stop()
        {
            Unsubscribe();
        }

        #endregion

        #region Private methods

        private void Subscribe()
        {
            _subscriptions.Add(_pluginContext.Operation.RegisterCashRegisterFactory(cashRegisterFactory));
            _subscriptions.Add(_pluginContext.Operation.RegisterChequeTaskProcessor(chequeTaskProcessor));
            _subscriptions.Add(RestaurantHelpers.SubscribeRestaurantChanges());
            _subscriptions.Add(RestaurantHelpers.SubscribeTerminalChanges());
            _subscriptions.Add(_pluginContext.Operation.AddButtonToPluginsMenu(EfstaFrResources.CertificationDetails,
                x => aboutViewer.Show(x.Item1)));
            _subscriptions.Add(printFiscalChequeButton.RegisterButton());
            // Scan keeps the last two users seen. On each change the old "current" becomes
            // "previous" and the new user becomes "current", so "previous" is the user being left
            // and "current" the user just logged on. Example: A then B gives (A, B), so A is logged
            // out and B logged on. The first change gives (null, A), so only a logon is recorded.
            _subscriptions.Add(PluginContext.Notifications.CurrentUserChanged.Scan(
                (previous: (IUser)null, current: (IUser)null),  // starting value
                (users, currentUser) => (users.current, currentUser)).Subscribe(users =>
                {
                    if (users.previous != null)
                    {
                        // Logout is recorded before logon, so the audit keeps the order of the
                        // switch.
                        cachedAPIRequestService.RegisterAudit(AuditEvent.UserLogout, users.previous,
                            users.previous.Name);
                    }

                    if (users.current != null)
                    {
                        cachedAPIRequestService.RegisterAudit(AuditEvent.UserLogon, users.current,
                            users.current.Name);
                    }
                }));
            // Both change streams are mapped to Unit so one handler serves either; configuration
            // is refreshed before the audit is recorded.
            _subscriptions.Add(Observable.Merge(
                RestaurantHelpers.RestaurantPropertiesChanged.Select(_ => Unit.Default),
                RestaurantHelpers.TerminalPropertiesChanged.Select(_ => Unit.Default))
                .Subscribe(_ =>
            {
                cachedAPIRequestService.Configure();
                cachedAPIRequestService.RegisterAudit(AuditEvent.RestaurantPropertiesChanged);
            }));
            _subscriptions.Add(orderHelpers.SubscribeOnOrderChanges());
            // Passes a method group; the handler receives each printer id and document pair before
            // formatting and returns the document to use.
            _subscriptions.Add(_pluginContext.Operation.RegisterBeforeFormatDocumentHandler(Helpers.BeforeFormatDocumentHandler.Register));
            // The closed-order button passes three callback values to BtnPrintReceipt, while the
            // past-order button below passes only two.
            _subscriptions.Add(_pluginContext.Operation.AddButtonToClosedOrderScreen(EfstaFrResources.PrintFiscalCheque,
                x => btnHelpers.BtnPrintReceipt(x.Item1, x.Item2, x.Item3),
                BtnHelpers.PrintReceiptCopyIcon));
            _subscriptions.Add(_pluginContext.Operation.AddButtonToPastOrderScreen(EfstaFrResources.PrintFiscalCheque,
                x => btnHelpers.BtnPrintReceipt(x.Item1, x.Item2),
                BtnHelpers.PrintReceiptCopyIcon));
            
            // Checked only once, at start, so the chosen branch holds for the whole life of these
            // subscriptions.
            if (HostTerminal.IsMainTerminal)
            {
                RegisterExternalOperation();
            }
            else
            {
                TrySaveAllTransactionInMain();
            }

            // Nothing calls InitLocalization at start; cultures are applied only when the host
            // reports a change.
            _subscriptions.Add(_pluginContext.Notification.CurrentCultureChanged.Subscribe(cultures => InitLocalization(cultures.Item1, cultures.Item2)));
        }

        private void TrySaveAllTransactionInMain()
        {
            // Reads transactions left in the old local store and sends each one through the
            // external operation.
            var storage = new OldStorage();
            var transactions = storage.TryGetDataFromOldDb();
            // A null or empty result returns early and leaves the store untouched.
            if (transactions == null || transactions.Count() == 0) return;

            foreach (var transaction in transactions)
            {
                var item = new PaymentTransactionEntityItem(transaction.OrderId, transaction.TransactionInfo, transaction.Receipt);
                // Sends run one after another on the thread running Start, so a large store delays
                // the culture subscription that follows.
                externalOperation.SendPaymentTransaction(item);
            }
            // Runs only after every send in the loop returns. Sends log their failures and do not
            // throw, so the store is cleared even when a record did not reach the main terminal.
            storage.RemoveData();
        }

        private void RegisterExternalOperation()
        {
            // Registers two named operations with the host: the GetData name routes to
            // SendPaymentTransaction and the SaveData name to SavePaymentTransaction, each name
            // passed as both of the first two arguments.
            _subscriptions.Add(_pluginContext.Operation.RegisterExternalOperation(externalOperation.OperationNameGetData, externalOperation.OperationNameGetData, externalOperation.SendPaymentTransaction));
            _subscriptions.Add(_pluginContext.Operation.RegisterExternalOperation(externalOperation.OperationNameSaveData, externalOperation.OperationNameSaveData, externalOperation.SavePaymentTransaction));
        }

        private void Unsubscribe()
        {
            // Removes at once every button, handler and subscription added in Subscribe.
            _subscriptions.Dispose();
        }

        private void InitLocalization(CultureInfo culture = null, CultureInfo uiCulture = null)
        {
            // Falls back to the terminal's cultures only when neither was supplied; a single null
            // is passed on as is.
            if(culture == null && uiCulture == null)
            {
                culture = HostTerminal.Culture;
                uiCulture = HostTerminal.UICulture;
            }

            // Setting both the process defaults and the current thread's values affects threads
            // started later as well as the thread raising the change.
            CultureInfo.DefaultThreadCurrentUICulture = uiCulture;
            CultureInfo.DefaultThreadCurrentCulture = culture;
            Thread.CurrentThread.CurrentUICulture = uiCulture;
            Thread.CurrentThread.CurrentCulture = culture;
        }
        #endregion
    }
}
