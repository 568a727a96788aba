// Stand-in for the host till program's plug-in API (the host is not rebuilt): only the members the
// plug-in calls. Whoever plays the host (the example, the tests) sets PluginContext.
using System;
using System.Collections.Generic;
using System.Globalization;
using Brarovo.Front.Api.Data.Common;
using Brarovo.Front.Api.Data.Device;
using Brarovo.Front.Api.Data.Orders;
using Brarovo.Front.Api.Data.Organization;
using Brarovo.Front.Api.Data.Organization.Sections;
using Brarovo.Front.Api.Data.Print;
using Brarovo.Front.Api.Data.Security;
using Brarovo.Front.Api.Devices;
using Brarovo.Front.Api.UI;

namespace Brarovo.Front.Api
{
    public static class PluginContext
    {
        public static IOperationService Operations { get; set; }
        public static INotificationService Notifications { get; set; }
        public static IPluginIntegrationService Integration { get; set; }
        public static ILog Log { get; set; }

        /// <summary>Asks the host to unload the plug-in; the host sets what that does.</summary>
        public static Action ShutdownHandler { get; set; }

        public static void Shutdown() => ShutdownHandler?.Invoke();
    }

    /// <summary>The plug-in's entry point: the host constructs it and disposes it on unload.</summary>
    public interface IFrontPlugin : IDisposable
    {
    }

    public interface ILog
    {
        void Info(string message);
        void InfoFormat(string format, params object[] args);
        void Warn(string message);
        void Error(string message);
        void Error(string message, Exception exception);
    }

    public interface IPluginIntegrationService
    {
        string GetApplicationVersion();
        string GetConfigsDirectoryPath();
        string GetDataStorageDirectoryPath();
    }

    public interface IRestaurantOperations
    {
        IOrganizationData GetCurrentOrganizationData();
    }

    public interface IOrganizationData
    {
        ITerminalsGroup CurrentTerminalsGroup { get; }
    }

    public sealed class EntityChangedEventArgs<T>
    {
        public EntityChangedEventArgs(T entity) => Entity = entity;

        public T Entity { get; }
    }

    public interface IOperationService
    {
        IDisposable RegisterCashRegisterFactory(ICashRegisterFactory factory);
        IDisposable RegisterChequeTaskProcessor(IChequeTaskProcessor processor);
        IDisposable RegisterBeforeFormatDocumentHandler(Func<(Guid printerId, Document document), Document> handler);
        IDisposable AddButtonToPluginsMenu(string caption, Action<(IViewManager vm, IUser user)> action);
        IDisposable AddButtonToClosedOrderScreen(string caption, Action<(IViewManager vm, IOrder order, ICashRegisterInfo cashRegister)> action, string iconGeometry = null);
        IDisposable AddButtonToPastOrderScreen(string caption, Action<(IViewManager vm, PastOrder pastOrder)> action, string iconGeometry = null);
        /// <summary>A button the cashier switches on and off; its state is the plug-in's to read.</summary>
        IDisposable AddToggleButton(string caption, bool isChecked, Action<bool> toggled);
        void SetToggleButtonState(IDisposable button, bool isChecked);

        IDisposable RegisterExternalOperation(string serviceName, string methodName, Func<(byte[] data, string id, int scheduledDatabase, Guid processId), byte[]> handler);
        IDisposable RegisterExternalOperation<TIn, TOut>(string serviceName, string methodName, Func<(TIn argument, ITerminal caller), TOut> handler);
        byte[] CallExternalOperation(int moduleId, string serviceName, string methodName, byte[] data, ITerminal terminal);
        TOut CallExternalOperation<TIn, TOut>(int moduleId, string serviceName, string methodName, TIn argument, ITerminal terminal);

        IHostTerminalSettings GetHostTerminalSettings();
        ITerminalsGroup GetHostTerminalsGroup();
        IRestaurantOperations GetRestaurantOperations();
        IRestaurant GetCurrentRestaurant();
        ITerminal GetCurrentTerminal();
        IEnumerable<ITerminal> GetTerminalsGroupTerminals(ITerminalsGroup group);
        IEnumerable<IRestaurantSection> GetTerminalsGroupRestaurantSections(ITerminalsGroup group);

        void AddNotificationMessage(string message, string source);
        void AddErrorMessage(string message, string source);
        void AddOrUpdateCustomData(string key, string value);
        string TryGetCustomData(string key);

        ICashRegisterInfo GetCashRegisterInfoById(Guid id);
        ICashRegisterInfo TryGetCashRegisterInfoById(Guid id);
        ICafeSession TryGetCafeSessionByCashRegister(ICashRegisterInfo cashRegister);
        Document GetReportMarkupById(string reportId, ICashRegisterInfo cashRegister);
        IPrinterQueueRef GetReportPrinter();
        IPrinterQueueRef TryGetBillPrinter(IRestaurantSection section, bool returnNullIfNotConfigured);
        IPrinterQueueRef TryGetReceiptChequePrinter(bool returnNullIfNotConfigured);
        bool Print(IPrinterQueueRef printer, Document document, bool sync);

        IUser GetUserById(Guid id);
        ICredentials AuthenticateByPin(string pin);
        IOrder TryGetOrderById(Guid id);
        IOrder GetOrderById(Guid id);
        string TryGetOrderExternalDataByKey(IOrder order, string key);
        void AddOrderExternalData(string key, ExternalDataItem item, IOrder order, ICredentials credentials);
    }

    public interface INotificationService
    {
        IObservable<IUser> CurrentUserChanged { get; }
        IObservable<IRestaurant> RestaurantChanged { get; }
        IObservable<EntityChangedEventArgs<ITerminal>> TerminalChanged { get; }
        IObservable<(CultureInfo culture, CultureInfo uiCulture)> CurrentCultureChanged { get; }
        IObservable<(IOrder order, IUser user, IOperationService os, IViewManager vm)> BeforeOrderBill { get; }
        IObservable<(IOrder order, IUser user)> OrderBillCancelled { get; }
        IObservable<(IOrder order, IUser user, IViewManager vm)> BeforeDeleteOrder { get; }
        IObservable<(IOrder order, Guid stornoOrderId, IUser user)> OrderStorned { get; }
        IObservable<(IOrder order, Guid[] newOrderIds, IUser user)> OrderSplittedByCashRegisters { get; }
        IObservable<(IOrder order, IReadOnlyCollection<IOrderRootItem> items, IReadOnlyCollection<IOrderModifierItem> modifiers, IDeletionMethod method, IUser user, IViewManager vm)> BeforeDeletePrintedItems { get; }
        IObservable<(IOrder order, IReadOnlyCollection<IOrderRootItem> items, IReadOnlyCollection<IOrderModifierItem> modifiers, IUser user, IViewManager vm)> BeforeDeleteNonPrintedItems { get; }
    }
}
