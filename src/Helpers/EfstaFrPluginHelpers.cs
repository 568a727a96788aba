/*
 * Wires up the plugin's runtime behaviour in one call and returns a single handle whose disposal
 * tears it all down. It subscribes to restaurant, terminal and order changes and registers the
 * cheque task processor and the document-formatting handler. It also adds menu and order-screen
 * buttons, records logon and logout audit events, and starts synchronization in server or client
 * mode. When restaurant or terminal properties change, it reconfigures the fiscal service.
 */
using System;
using System.Reactive;
using System.Reactive.Disposables;
using System.Reactive.Linq;
using Brarovo.Front.Api.EfstaFr.EfstServices;
using Brarovo.Front.Api.EfstaFr.Resources;
using Brarovo.Front.Api.EfstaFr.Ui;
using Brarovo.Front.Api.Data.Organization;

namespace Brarovo.Front.Api.EfstaFr.Helpers
{
    internal static class EfstaFrPluginHelpers
    {
        /// <summary>
        /// Подписки на события.
        /// </summary>
        /// <param name="terminalSettings">Настройки терминала.</param>
        /// <returns>Набор подписок.</returns>
        internal static IDisposable SubscriptionsList(IHostTerminalSettings terminalSettings)
        {
            // Every registration below is added to this container, so disposing the returned value
            // disposes all of them together.
            var subscriptions = new CompositeDisposable();

            subscriptions.Add(RestaurantHelpers.SubscribeRestaurantChanges());
            subscriptions.Add(RestaurantHelpers.SubscribeTerminalChanges());

            subscriptions.Add(PluginContext.Operations.RegisterChequeTaskProcessor(EfstaFrChequeTaskProcessor.Instance));

            subscriptions.Add(PluginContext.Operations.AddButtonToPluginsMenu(EfstaFrResources.CertificationDetails,
                x => AboutViewer.Show(x.Item1)));

            subscriptions.Add(PrintFiscalChequeButton.Instance.ButtonObj);

            // Scan keeps the previous and current user as a pair, starting from (null, null). When
            // user A logs in, the pair is (null, A) and only a logon for A is recorded. Switching
            // to B gives (A, B): a logout for A, then a logon for B. Logging out gives (B, null)
            // and only a logout for B.
            subscriptions.Add(PluginContext.Notifications.CurrentUserChanged
              .Scan((old: (Data.Security.IUser)null, current: (Data.Security.IUser)null),
                    (x, currentUser) => (x.current, currentUser))
              .Subscribe(x =>
              {
                  if (x.old != null)
                      EfstaFrService.RegisterAudit(EfstaFrProtocol.AuditEvent.UserLogout, x.old, x.old.Name);
                  if (x.current != null)
                      EfstaFrService.RegisterAudit(EfstaFrProtocol.AuditEvent.UserLogon, x.current, x.current.Name);
              }));

            // The main terminal subscribes as the synchronization server; every other terminal
            // subscribes as a client.
            subscriptions.Add(terminalSettings.IsMainTerminal
                ? SynchronizationService.SubscribeAsServer()
                : SynchronizationService.SubscribeAsClient());

            subscriptions.Add(Observable.Merge(
                    RestaurantHelpers.RestaurantPropertiesChanged.Select(_ => Unit.Default),
                    RestaurantHelpers.TerminalPropertiesChanged.Select(_ => Unit.Default)
                )
                .Subscribe(_ =>
                {
                    // A change of either kind reconfigures the service first, then registers a
                    // RestaurantPropertiesChanged audit event with a null user.
                    EfstaFrService.Configure();
                    EfstaFrService.RegisterAudit(EfstaFrProtocol.AuditEvent.RestaurantPropertiesChanged, null);
                }));

            subscriptions.Add(OrderHelpers.SubscribeOnOrderChanges());

            subscriptions.Add(PluginContext.Operations
                                        .RegisterBeforeFormatDocumentHandler(BeforeFormatDocumentHandler.Register));

            // The closed-order button passes three values from the host's tuple to
            // BtnPrintReceipt, while the past-order button below passes only two.
            subscriptions.Add(PluginContext.Operations.AddButtonToClosedOrderScreen(EfstaFrResources.PrintFiscalCheque,
                              x => BtnHelpers.BtnPrintReceipt(x.Item1, x.Item2, x.Item3), BtnHelpers.PrintReceiptCopyIcon));

            subscriptions.Add(PluginContext.Operations.AddButtonToPastOrderScreen(EfstaFrResources.PrintFiscalCheque,
                              x => BtnHelpers.BtnPrintReceipt(x.Item1, x.Item2), BtnHelpers.PrintReceiptCopyIcon));

            return subscriptions;
        }
    }
}
