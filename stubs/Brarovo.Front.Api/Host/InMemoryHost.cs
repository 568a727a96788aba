// Stand-in for the host till program (the host is not rebuilt): a plain in-memory host behind the
// plug-in API. It holds the restaurant, terminals, users, orders and printers of one terminal,
// raises the notifications the plug-in subscribes to, and plays the cashier's actions the way the
// till would. External operations to another terminal go over loopback HTTP to that terminal's host.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Net;
using System.Reactive.Disposables;
using System.Reactive.Subjects;
using System.Text;
using System.Threading;
using System.Xml.Linq;
using Brarovo.Front.Api.Data.Common;
using Brarovo.Front.Api.Data.Device;
using Brarovo.Front.Api.Data.Device.Results;
using Brarovo.Front.Api.Data.Device.Settings;
using Brarovo.Front.Api.Data.Device.Tasks;
using Brarovo.Front.Api.Data.Orders;
using Brarovo.Front.Api.Data.Organization;
using Brarovo.Front.Api.Data.Organization.Sections;
using Brarovo.Front.Api.Data.Payments;
using Brarovo.Front.Api.Data.Print;
using Brarovo.Front.Api.Data.Security;
using Brarovo.Front.Api.Devices;
using Brarovo.Front.Api.Exceptions;
using Brarovo.Front.Api.UI;
using Newtonsoft.Json;
using ICredentials = Brarovo.Front.Api.Data.Security.ICredentials;

namespace Brarovo.Front.Api.Host
{
    /// <summary>What a host starts from: the restaurant, its terminals, users, sections and orders.</summary>
    public sealed class HostData
    {
        public string ApplicationVersion { get; set; } = "8.9.15.0";
        public Restaurant Restaurant { get; set; }
        public List<Terminal> Terminals { get; set; } = new List<Terminal>();
        public Guid MainTerminalId { get; set; }
        /// <summary>The terminal this host is.</summary>
        public Guid TerminalId { get; set; }
        public List<User> Users { get; set; } = new List<User>();
        public List<RestaurantSection> Sections { get; set; } = new List<RestaurantSection>();
        public List<Order> Orders { get; set; } = new List<Order>();

        public static readonly JsonSerializerSettings JsonSettings = new JsonSerializerSettings
        {
            TypeNameHandling = TypeNameHandling.Auto
        };

        public static HostData Load(string path) => JsonConvert.DeserializeObject<HostData>(File.ReadAllText(path), JsonSettings);
    }

    /// <summary>A button the cashier presses on a screen of the till.</summary>
    public sealed class HostButton<T>
    {
        public string Caption { get; set; }
        public string Icon { get; set; }
        public Action<T> Action { get; set; }
    }

    /// <summary>A button the cashier switches on and off.</summary>
    public sealed class ToggleButton : IDisposable
    {
        public string Caption { get; set; }
        public bool IsChecked { get; set; }
        public Action<bool> Toggled { get; set; }
        public Action Removed { get; set; }

        public void Dispose() => Removed?.Invoke();
    }

    public sealed class InMemoryHost : IOperationService, INotificationService, IPluginIntegrationService, ILog,
        IRestaurantOperations, IOrganizationData, IDisposable
    {
        private readonly Dictionary<(string service, string method), Func<string, ITerminal, string>> _externalOperations =
            new Dictionary<(string service, string method), Func<string, ITerminal, string>>();
        private readonly Dictionary<string, string> _customData = new Dictionary<string, string>();
        private HttpListener _listener;
        private int _sessionNumber;

        public InMemoryHost(HostData data, string dataDirectory, TextWriter output)
        {
            Data = data;
            DataDirectory = dataDirectory;
            Output = output;
            Restaurant = data.Restaurant;
            CurrentTerminal = data.Terminals.Single(t => t.Id == data.TerminalId);
            Group = new TerminalsGroup { MainTerminal = data.Terminals.SingleOrDefault(t => t.Id == data.MainTerminalId) };
            TerminalSettings = new HostTerminalSettings { IsMainTerminal = data.MainTerminalId == data.TerminalId };
            ViewManager = new ScriptedViewManager(output);
        }

        public HostData Data { get; }
        public string DataDirectory { get; }
        public TextWriter Output { get; }
        public Restaurant Restaurant { get; private set; }
        public Terminal CurrentTerminal { get; }
        public TerminalsGroup Group { get; }
        public HostTerminalSettings TerminalSettings { get; }
        public ScriptedViewManager ViewManager { get; }
        public IUser CurrentUser { get; private set; }
        public bool ShutdownRequested { get; private set; }

        public PrinterQueueRef BillPrinter { get; set; } = new PrinterQueueRef { Name = "Bill printer" };
        public PrinterQueueRef ReceiptPrinter { get; set; } = new PrinterQueueRef { Name = "Receipt printer" };
        public PrinterQueueRef ReportPrinter { get; set; } = new PrinterQueueRef { Name = "Report printer" };
        public List<(IPrinterQueueRef Printer, Document Document)> Printed { get; } = new List<(IPrinterQueueRef, Document)>();
        public List<string> Messages { get; } = new List<string>();
        public List<string> LogLines { get; } = new List<string>();
        /// <summary>Where the plug-in's log goes besides LogLines; null keeps it in memory.</summary>
        public TextWriter LogOutput { get; set; }

        public List<ICashRegisterFactory> CashRegisterFactories { get; } = new List<ICashRegisterFactory>();
        public List<IChequeTaskProcessor> ChequeTaskProcessors { get; } = new List<IChequeTaskProcessor>();
        public List<Func<(Guid printerId, Document document), Document>> DocumentHandlers { get; } = new List<Func<(Guid, Document), Document>>();
        public List<HostButton<(IViewManager vm, IUser user)>> PluginsMenuButtons { get; } = new List<HostButton<(IViewManager, IUser)>>();
        public List<HostButton<(IViewManager vm, IOrder order, ICashRegisterInfo cashRegister)>> ClosedOrderButtons { get; } = new List<HostButton<(IViewManager, IOrder, ICashRegisterInfo)>>();
        public List<HostButton<(IViewManager vm, PastOrder pastOrder)>> PastOrderButtons { get; } = new List<HostButton<(IViewManager, PastOrder)>>();
        public List<ToggleButton> ToggleButtons { get; } = new List<ToggleButton>();
        public List<CashRegisterInfo> CashRegisters { get; } = new List<CashRegisterInfo>();
        public Dictionary<Guid, CafeSession> CafeSessions { get; } = new Dictionary<Guid, CafeSession>();

        public Subject<IUser> CurrentUserChangedSubject { get; } = new Subject<IUser>();
        public Subject<IRestaurant> RestaurantChangedSubject { get; } = new Subject<IRestaurant>();
        public Subject<EntityChangedEventArgs<ITerminal>> TerminalChangedSubject { get; } = new Subject<EntityChangedEventArgs<ITerminal>>();
        public Subject<(CultureInfo, CultureInfo)> CurrentCultureChangedSubject { get; } = new Subject<(CultureInfo, CultureInfo)>();
        public Subject<(IOrder, IUser, IOperationService, IViewManager)> BeforeOrderBillSubject { get; } = new Subject<(IOrder, IUser, IOperationService, IViewManager)>();
        public Subject<(IOrder, IUser)> OrderBillCancelledSubject { get; } = new Subject<(IOrder, IUser)>();
        public Subject<(IOrder, IUser, IViewManager)> BeforeDeleteOrderSubject { get; } = new Subject<(IOrder, IUser, IViewManager)>();
        public Subject<(IOrder, Guid, IUser)> OrderStornedSubject { get; } = new Subject<(IOrder, Guid, IUser)>();
        public Subject<(IOrder, Guid[], IUser)> OrderSplittedSubject { get; } = new Subject<(IOrder, Guid[], IUser)>();
        public Subject<(IOrder, IReadOnlyCollection<IOrderRootItem>, IReadOnlyCollection<IOrderModifierItem>, IDeletionMethod, IUser, IViewManager)> BeforeDeletePrintedItemsSubject { get; } =
            new Subject<(IOrder, IReadOnlyCollection<IOrderRootItem>, IReadOnlyCollection<IOrderModifierItem>, IDeletionMethod, IUser, IViewManager)>();
        public Subject<(IOrder, IReadOnlyCollection<IOrderRootItem>, IReadOnlyCollection<IOrderModifierItem>, IUser, IViewManager)> BeforeDeleteNonPrintedItemsSubject { get; } =
            new Subject<(IOrder, IReadOnlyCollection<IOrderRootItem>, IReadOnlyCollection<IOrderModifierItem>, IUser, IViewManager)>();

        /// <summary>Makes this host the one the plug-in sees.</summary>
        public void Install()
        {
            PluginContext.Operations = this;
            PluginContext.Notifications = this;
            PluginContext.Integration = this;
            PluginContext.Log = this;
            PluginContext.ShutdownHandler = () =>
            {
                ShutdownRequested = true;
                Output.WriteLine("Host: the plug-in asked to shut down.");
            };
        }

        #region The cashier's actions

        public void LogOn(IUser user)
        {
            CurrentUser = user;
            CurrentUserChangedSubject.OnNext(user);
        }

        /// <summary>
        /// The factory's default settings as the till's settings screen copies them, with the
        /// values the user typed in by setting name.
        /// </summary>
        public static CashRegisterSettings Settings(ICashRegisterFactory factory, params (string Name, string Value)[] values)
        {
            var settings = JsonConvert.DeserializeObject<CashRegisterSettings>(
                JsonConvert.SerializeObject(factory.DefaultDeviceSettings, HostData.JsonSettings), HostData.JsonSettings);
            foreach (var (name, value) in values)
            {
                switch (settings.Settings.Single(s => s.Name == name))
                {
                    case DeviceStringSetting s: s.Value = value; break;
                    case DeviceNumberSetting n: n.Value = decimal.Parse(value, CultureInfo.InvariantCulture); break;
                    case DeviceBooleanSetting b: b.Value = bool.Parse(value); break;
                }
            }
            return settings;
        }

        public ICashRegister CreateCashRegister(string factoryCode, CashRegisterInfo info, CashRegisterSettings settings)
        {
            var factory = CashRegisterFactories.Single(f => f.FactoryCode == factoryCode);
            CashRegisters.Add(info);
            var cashRegister = factory.Create(info.Id, settings);
            cashRegister.Setup(settings);
            return cashRegister;
        }

        private ICashRegisterInfo Info(ICashRegister cashRegister) => GetCashRegisterInfoById(cashRegister.DeviceId);

        public CashRegisterResult OpenShift(ICashRegister cashRegister)
        {
            ChequeTaskProcessors.ForEach(p => p.BeforeOpenSession(Info(cashRegister), CurrentUser, ViewManager));
            var result = cashRegister.DoOpenSession(new OpenSessionTask(), CurrentUser, ViewManager);
            CafeSessions[cashRegister.DeviceId] = new CafeSession { Number = ++_sessionNumber, OpenTime = DateTime.Now, CashRegister = Info(cashRegister) };
            ChequeTaskProcessors.ForEach(p => p.AfterOpenSession(Info(cashRegister), new PostResult(), ViewManager));
            return result;
        }

        /// <summary>
        /// Pays the order, or refunds it. A refund of an order of an earlier shift goes through a
        /// new refund order whose past order is the paid one.
        /// </summary>
        public CashRegisterResult DoCheque(ICashRegister cashRegister, Order order, bool isRefund = false, bool pastOrder = false)
        {
            var task = new ChequeTask
            {
                OrderId = pastOrder ? Guid.NewGuid() : order.Id,
                OrderNumber = order.Number,
                CashierId = CurrentUser.Id,
                IsRefund = isRefund,
                Sales = order.Items.Where(i => !i.Deleted).SelectMany(Order.Lines).Select(l => new ChequeSale { Name = l.Name, Amount = l.Amount, Sum = l.Sum }).ToList(),
                CashPayments = order.Payments.Where(p => p.Type.IsCash).Select(p => new ChequePayment { Name = p.Type.Name, Sum = p.Sum }).ToList(),
                CardPayments = order.Payments.Where(p => !p.Type.IsCash).Select(p => new ChequePayment { Name = p.Type.Name, Sum = p.Sum }).ToList(),
            };
            var extensions = new CashRegisterChequeExtensions { PastOrderId = order.Id };
            ChequeTaskProcessors.ForEach(p => p.BeforeDoChequeAction(task, Info(cashRegister), extensions, ViewManager));
            var result = cashRegister.DoCheque(task, ViewManager, null, this);
            order.Status = isRefund ? OrderStatus.OPENED : OrderStatus.CLOSED;
            ChequeTaskProcessors.ForEach(p => p.AfterDoChequeAction(task, new PostResult(), Info(cashRegister), this, ViewManager));
            return result;
        }

        public CashRegisterResult XReport(ICashRegister cashRegister)
        {
            ChequeTaskProcessors.ForEach(p => p.BeforeXReport(Info(cashRegister), CurrentUser, ViewManager));
            var result = cashRegister.DoXReport(new XReportTask(), CurrentUser, ViewManager);
            ChequeTaskProcessors.ForEach(p => p.AfterXReport(Info(cashRegister), new PostResult(), ViewManager));
            return result;
        }

        public CashRegisterResult ZReport(ICashRegister cashRegister)
        {
            ChequeTaskProcessors.ForEach(p => p.BeforeZReport(Info(cashRegister), 0, CurrentUser, ViewManager));
            CafeSessions.TryGetValue(cashRegister.DeviceId, out var session);
            var result = cashRegister.DoZReport(session, new ZReportTask(), CurrentUser, ViewManager);
            CafeSessions.Remove(cashRegister.DeviceId);
            ChequeTaskProcessors.ForEach(p => p.AfterZReport(Info(cashRegister), new PostResult(), CurrentUser, ViewManager));
            return result;
        }

        public CashRegisterResult PayIn(ICashRegister cashRegister, decimal sum)
        {
            ChequeTaskProcessors.ForEach(p => p.BeforePayIn(Info(cashRegister), sum, false, CurrentUser, ViewManager));
            var result = cashRegister.DoPayIn(new PayInTask { Sum = sum }, CurrentUser, ViewManager);
            ChequeTaskProcessors.ForEach(p => p.AfterPayIn(Info(cashRegister), sum, new PostResult(), ViewManager));
            return result;
        }

        public CashRegisterResult PayOut(ICashRegister cashRegister, decimal sum)
        {
            ChequeTaskProcessors.ForEach(p => p.BeforePayOut(Info(cashRegister), sum, ref sum, false, CurrentUser, ViewManager));
            var result = cashRegister.DoPayOut(new PayOutTask { Sum = sum }, CurrentUser, ViewManager);
            ChequeTaskProcessors.ForEach(p => p.AfterPayOut(Info(cashRegister), sum, new PostResult(), ViewManager));
            return result;
        }

        /// <summary>Prints the guest bill; a plug-in that throws OperationCanceledException cancels it.</summary>
        public bool Bill(Order order)
        {
            try
            {
                BeforeOrderBillSubject.OnNext((order, CurrentUser, this, ViewManager));
            }
            catch (OperationCanceledException e)
            {
                Output.WriteLine($"Host: bill of order #{order.Number} cancelled: {e.Message}");
                return false;
            }

            order.Status = OrderStatus.BILLED_UNCLOSED;
            return true;
        }

        public void CancelBill(Order order)
        {
            order.Status = OrderStatus.OPENED;
            OrderBillCancelledSubject.OnNext((order, CurrentUser));
        }

        public void DeleteOrder(Order order)
        {
            BeforeDeleteOrderSubject.OnNext((order, CurrentUser, ViewManager));
            order.Status = OrderStatus.DELETED;
            Data.Orders.Remove(order);
        }

        public void StornOrder(Order order) => OrderStornedSubject.OnNext((order, Guid.NewGuid(), CurrentUser));

        public void SplitOrder(Order order) => OrderSplittedSubject.OnNext((order, new[] { Guid.NewGuid(), Guid.NewGuid() }, CurrentUser));

        public void DeleteItems(Order order, IReadOnlyCollection<IOrderRootItem> items, bool printed)
        {
            var none = new List<IOrderModifierItem>();
            if (printed)
                BeforeDeletePrintedItemsSubject.OnNext((order, items, none, new DeletionMethod { Name = "Write-off" }, CurrentUser, ViewManager));
            else
                BeforeDeleteNonPrintedItemsSubject.OnNext((order, items, none, CurrentUser, ViewManager));
            foreach (var item in items)
                order.Items.Remove(item);
        }

        public void ChangeRestaurant(Restaurant restaurant)
        {
            Restaurant = restaurant;
            RestaurantChangedSubject.OnNext(restaurant);
        }

        public void RenameTerminal(Terminal terminal, string name)
        {
            terminal.Name = name;
            TerminalChangedSubject.OnNext(new EntityChangedEventArgs<ITerminal>(new Terminal { Id = terminal.Id, Name = name, Port = terminal.Port }));
        }

        public void ChangeCulture(CultureInfo culture) => CurrentCultureChangedSubject.OnNext((culture, culture));

        public void Toggle(string caption)
        {
            var button = ToggleButtons.Single(b => b.Caption == caption);
            button.IsChecked = !button.IsChecked;
            button.Toggled(button.IsChecked);
        }

        #endregion

        #region External operations between terminals

        /// <summary>Answers the external operations of other terminals on this terminal's loopback port.</summary>
        public void ServeExternalOperations()
        {
            _listener = new HttpListener();
            _listener.Prefixes.Add($"http://127.0.0.1:{CurrentTerminal.Port}/");
            _listener.Start();
            new Thread(() =>
            {
                while (_listener.IsListening)
                {
                    HttpListenerContext context;
                    try { context = _listener.GetContext(); }
                    catch (Exception) { return; }
                    ThreadPool.QueueUserWorkItem(_ => Answer(context));
                }
            }) { IsBackground = true }.Start();
        }

        private void Answer(HttpListenerContext context)
        {
            var parts = context.Request.Url.AbsolutePath.Trim('/').Split('/').Select(Uri.UnescapeDataString).ToArray();
            string body;
            using (var reader = new StreamReader(context.Request.InputStream, Encoding.UTF8))
                body = reader.ReadToEnd();
            var caller = Data.Terminals.FirstOrDefault(t => t.Id.ToString() == context.Request.Headers["Terminal"]);
            try
            {
                Reply(context, 200, RunHere(parts[0], parts[1], body, caller));
            }
            catch (Exception e)
            {
                Reply(context, 500, e.Message);
            }
        }

        /// <summary>Runs an operation registered on this terminal, with its argument and answer as JSON.</summary>
        private string RunHere(string serviceName, string methodName, string json, ITerminal caller)
        {
            if (!_externalOperations.TryGetValue((serviceName, methodName), out var handler))
                throw new ExternalOperationFailedException($"No operation {serviceName}.{methodName} on {CurrentTerminal.Name}.");
            return handler(json, caller);
        }

        private static void Reply(HttpListenerContext context, int status, string text)
        {
            var bytes = Encoding.UTF8.GetBytes(text ?? "");
            context.Response.StatusCode = status;
            context.Response.OutputStream.Write(bytes, 0, bytes.Length);
            context.Response.Close();
        }

        private IDisposable RegisterExternalOperation(string serviceName, string methodName, Func<string, ITerminal, string> handler)
        {
            _externalOperations[(serviceName, methodName)] = handler;
            return Disposable.Create(() => _externalOperations.Remove((serviceName, methodName)));
        }

        public IDisposable RegisterExternalOperation(string serviceName, string methodName, Func<(byte[] data, string id, int scheduledDatabase, Guid processId), byte[]> handler) =>
            RegisterExternalOperation(serviceName, methodName, (json, caller) =>
                JsonConvert.SerializeObject(handler((JsonConvert.DeserializeObject<byte[]>(json), caller?.Name, 0, Guid.NewGuid()))));

        public IDisposable RegisterExternalOperation<TIn, TOut>(string serviceName, string methodName, Func<(TIn argument, ITerminal caller), TOut> handler) =>
            RegisterExternalOperation(serviceName, methodName, (json, caller) =>
                JsonConvert.SerializeObject(handler((JsonConvert.DeserializeObject<TIn>(json), caller))));

        public byte[] CallExternalOperation(int moduleId, string serviceName, string methodName, byte[] data, ITerminal terminal) =>
            CallExternalOperation<byte[], byte[]>(moduleId, serviceName, methodName, data, terminal);

        /// <summary>Runs the operation on the given terminal: here, or in that terminal's host over loopback HTTP.</summary>
        public TOut CallExternalOperation<TIn, TOut>(int moduleId, string serviceName, string methodName, TIn argument, ITerminal terminal)
        {
            var json = JsonConvert.SerializeObject(argument);
            string answer;
            if (Equals(terminal, CurrentTerminal))
            {
                answer = RunHere(serviceName, methodName, json, CurrentTerminal);
            }
            else
            {
                var port = Data.Terminals.Single(t => t.Id == terminal.Id).Port;
                try
                {
                    using (var client = new WebClient { Encoding = Encoding.UTF8 })
                    {
                        client.Headers["Terminal"] = CurrentTerminal.Id.ToString();
                        answer = client.UploadString($"http://127.0.0.1:{port}/{Uri.EscapeDataString(serviceName)}/{Uri.EscapeDataString(methodName)}", json);
                    }
                }
                catch (WebException e)
                {
                    throw new ExternalOperationFailedException($"Terminal {terminal.Name} did not run {serviceName}.{methodName}: {e.Message}", e);
                }
            }

            return JsonConvert.DeserializeObject<TOut>(answer);
        }

        #endregion

        #region IOperationService

        public IDisposable RegisterCashRegisterFactory(ICashRegisterFactory factory) => Add(CashRegisterFactories, factory);
        public IDisposable RegisterChequeTaskProcessor(IChequeTaskProcessor processor) => Add(ChequeTaskProcessors, processor);
        public IDisposable RegisterBeforeFormatDocumentHandler(Func<(Guid printerId, Document document), Document> handler) => Add(DocumentHandlers, handler);

        public IDisposable AddButtonToPluginsMenu(string caption, Action<(IViewManager vm, IUser user)> action) =>
            Add(PluginsMenuButtons, new HostButton<(IViewManager, IUser)> { Caption = caption, Action = action });

        public IDisposable AddButtonToClosedOrderScreen(string caption, Action<(IViewManager vm, IOrder order, ICashRegisterInfo cashRegister)> action, string iconGeometry = null) =>
            Add(ClosedOrderButtons, new HostButton<(IViewManager, IOrder, ICashRegisterInfo)> { Caption = caption, Action = action, Icon = iconGeometry });

        public IDisposable AddButtonToPastOrderScreen(string caption, Action<(IViewManager vm, PastOrder pastOrder)> action, string iconGeometry = null) =>
            Add(PastOrderButtons, new HostButton<(IViewManager, PastOrder)> { Caption = caption, Action = action, Icon = iconGeometry });

        public IDisposable AddToggleButton(string caption, bool isChecked, Action<bool> toggled)
        {
            var button = new ToggleButton { Caption = caption, IsChecked = isChecked, Toggled = toggled };
            button.Removed = () => ToggleButtons.Remove(button);
            ToggleButtons.Add(button);
            return button;
        }

        public void SetToggleButtonState(IDisposable button, bool isChecked) => ((ToggleButton)button).IsChecked = isChecked;

        private static IDisposable Add<T>(List<T> list, T item)
        {
            list.Add(item);
            return Disposable.Create(() => list.Remove(item));
        }

        public IHostTerminalSettings GetHostTerminalSettings() => TerminalSettings;
        public ITerminalsGroup GetHostTerminalsGroup() => Group;
        public IRestaurantOperations GetRestaurantOperations() => this;
        public ITerminalsGroup CurrentTerminalsGroup => Group;
        public IOrganizationData GetCurrentOrganizationData() => this;
        public IRestaurant GetCurrentRestaurant() => Restaurant;
        public ITerminal GetCurrentTerminal() => CurrentTerminal;
        public IEnumerable<ITerminal> GetTerminalsGroupTerminals(ITerminalsGroup group) => Data.Terminals;
        public IEnumerable<IRestaurantSection> GetTerminalsGroupRestaurantSections(ITerminalsGroup group) => Data.Sections;

        public void AddNotificationMessage(string message, string source) => Message("Notification", message);
        public void AddErrorMessage(string message, string source) => Message("Error", message);

        private void Message(string kind, string message)
        {
            Messages.Add(message);
            Output.WriteLine($"Host {kind}: {message}");
        }

        public void AddOrUpdateCustomData(string key, string value) => _customData[key] = value;
        public string TryGetCustomData(string key) => _customData.TryGetValue(key, out var value) ? value : null;

        public ICashRegisterInfo GetCashRegisterInfoById(Guid id) =>
            TryGetCashRegisterInfoById(id) ?? throw new InvalidOperationException($"No cash register {id}.");
        public ICashRegisterInfo TryGetCashRegisterInfoById(Guid id) => CashRegisters.FirstOrDefault(c => c.Id == id);
        public ICafeSession TryGetCafeSessionByCashRegister(ICashRegisterInfo cashRegister) =>
            CafeSessions.TryGetValue(cashRegister.Id, out var session) ? session : null;

        /// <summary>The host's own X or Z report of the cash register's open shift.</summary>
        public Document GetReportMarkupById(string reportId, ICashRegisterInfo cashRegister)
        {
            var session = TryGetCafeSessionByCashRegister(cashRegister);
            var paid = Data.Orders.Where(o => o.Status == OrderStatus.CLOSED).ToList();
            return new Document
            {
                Markup = new XElement("doc",
                    new XElement("center", reportId),
                    new XElement("pair", new XAttribute("left", "Cash register"), new XAttribute("right", cashRegister.Name)),
                    new XElement("pair", new XAttribute("left", "Shift"), new XAttribute("right", session?.Number.ToString() ?? "closed")),
                    new XElement("pair", new XAttribute("left", "Orders paid"), new XAttribute("right", paid.Count)),
                    new XElement("pair", new XAttribute("left", "Revenue"), new XAttribute("right", paid.Sum(o => o.ResultSum).ToString("0.00", CultureInfo.InvariantCulture))))
            };
        }

        public IPrinterQueueRef GetReportPrinter() => ReportPrinter;
        public IPrinterQueueRef TryGetBillPrinter(IRestaurantSection section, bool returnNullIfNotConfigured) => BillPrinter;
        public IPrinterQueueRef TryGetReceiptChequePrinter(bool returnNullIfNotConfigured) => ReceiptPrinter;

        /// <summary>Runs the before-format handlers, then "prints": writes the markup to the output.</summary>
        public bool Print(IPrinterQueueRef printer, Document document, bool sync)
        {
            foreach (var handler in DocumentHandlers.ToList())
                document = handler((Guid.Empty, document));
            if (printer is PrinterQueueRef p && !p.Available)
                return false;
            Printed.Add((printer, document));
            Output.WriteLine($"--- {printer.Name} ---{Environment.NewLine}{document.Markup}");
            return true;
        }

        public IUser GetUserById(Guid id) => Data.Users.Single(u => u.Id == id);

        public ICredentials AuthenticateByPin(string pin) =>
            new Credentials(Data.Users.FirstOrDefault(u => u.Pin == pin) ?? throw new InvalidOperationException("Wrong PIN."));

        public IOrder TryGetOrderById(Guid id) => Data.Orders.FirstOrDefault(o => o.Id == id);
        public IOrder GetOrderById(Guid id) => TryGetOrderById(id) ?? throw new InvalidOperationException($"No order {id}.");

        public string TryGetOrderExternalDataByKey(IOrder order, string key) =>
            ((Order)order).ExternalData.TryGetValue(key, out var value) ? value : null;

        public void AddOrderExternalData(string key, ExternalDataItem item, IOrder order, ICredentials credentials) =>
            ((Order)order).ExternalData[key] = item.Value;

        #endregion

        #region INotificationService

        public IObservable<IUser> CurrentUserChanged => CurrentUserChangedSubject;
        public IObservable<IRestaurant> RestaurantChanged => RestaurantChangedSubject;
        public IObservable<EntityChangedEventArgs<ITerminal>> TerminalChanged => TerminalChangedSubject;
        public IObservable<(CultureInfo culture, CultureInfo uiCulture)> CurrentCultureChanged => CurrentCultureChangedSubject;
        public IObservable<(IOrder order, IUser user, IOperationService os, IViewManager vm)> BeforeOrderBill => BeforeOrderBillSubject;
        public IObservable<(IOrder order, IUser user)> OrderBillCancelled => OrderBillCancelledSubject;
        public IObservable<(IOrder order, IUser user, IViewManager vm)> BeforeDeleteOrder => BeforeDeleteOrderSubject;
        public IObservable<(IOrder order, Guid stornoOrderId, IUser user)> OrderStorned => OrderStornedSubject;
        public IObservable<(IOrder order, Guid[] newOrderIds, IUser user)> OrderSplittedByCashRegisters => OrderSplittedSubject;
        public IObservable<(IOrder order, IReadOnlyCollection<IOrderRootItem> items, IReadOnlyCollection<IOrderModifierItem> modifiers, IDeletionMethod method, IUser user, IViewManager vm)> BeforeDeletePrintedItems => BeforeDeletePrintedItemsSubject;
        public IObservable<(IOrder order, IReadOnlyCollection<IOrderRootItem> items, IReadOnlyCollection<IOrderModifierItem> modifiers, IUser user, IViewManager vm)> BeforeDeleteNonPrintedItems => BeforeDeleteNonPrintedItemsSubject;

        #endregion

        #region IPluginIntegrationService and ILog

        public string GetApplicationVersion() => Data.ApplicationVersion;
        public string GetConfigsDirectoryPath() => Directory.CreateDirectory(Path.Combine(DataDirectory, "configs")).FullName;
        public string GetDataStorageDirectoryPath() => Directory.CreateDirectory(Path.Combine(DataDirectory, "storage")).FullName;

        public void Info(string message) => Write("INFO", message);
        public void InfoFormat(string format, params object[] args) => Write("INFO", string.Format(format, args));
        public void Warn(string message) => Write("WARN", message);
        public void Error(string message) => Write("ERROR", message);
        public void Error(string message, Exception exception) => Write("ERROR", message + " " + exception);

        private void Write(string level, string message)
        {
            var line = $"{DateTime.Now:HH:mm:ss.fff} {level} {message}";
            lock (LogLines)
            {
                LogLines.Add(line);
                LogOutput?.WriteLine(line);
                LogOutput?.Flush();
            }
        }

        #endregion

        public void Dispose()
        {
            _listener?.Close();
        }
    }
}
