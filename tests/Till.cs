/*
 * Provides the shared fixture for every test in the Till collection. It starts the Efr.exe process
 * on a free port and records each line it prints, then loads data.json into an in-memory host with
 * fresh terminal ports, installs and serves it, and writes a config that points at the EFR port.
 * It then logs on the first user, creates an EFSTA [FR] cash register and opens its shift. Tests
 * build orders with NewOrder, Product and Modifier and wait on EFR output with WaitForEfr or
 * EfrCount. Dispose shuts down the plug-in, the host and the EFR process, in that order.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Threading;
using Brarovo.Front.Api;
using Brarovo.Front.Api.Data.Assortment;
using Brarovo.Front.Api.Data.Device;
using Brarovo.Front.Api.Data.Device.Settings;
using Brarovo.Front.Api.Data.Orders;
using Brarovo.Front.Api.Data.Organization.Sections;
using Brarovo.Front.Api.Data.Payments;
using Brarovo.Front.Api.Devices;
using Brarovo.Front.Api.EfstaFr;
using Brarovo.Front.Api.Host;
using Xunit;

namespace Tests
{
    /// <summary>
    /// Binds the Till fixture to this collection name, so xUnit creates one Till for all classes
    /// marked with it and does not run those classes in parallel.
    /// </summary>
    [CollectionDefinition("Till")]
    public class TillCollection : ICollectionFixture<Till>
    {
    }

    /// <summary>
    /// One till for all tests, as the plug-in keeps its restaurant, folders and database for the
    /// life of the process: the EFR stand-in on a free port, the in-memory host of the example's
    /// main terminal, the plug-in started in it, its cash register running with a shift open.
    /// </summary>
    public sealed class Till : IDisposable
    {
        /// <summary>
        /// Static and raised through Interlocked, so order numbers stay unique across threads; the
        /// first order gets 101.
        /// </summary>
        private static int _orderNumber = 100;
        private Process _efr;

        public Till()
        {
            Directory = Path.Combine(Path.GetTempPath(), "efsta-tests-" + Guid.NewGuid().ToString("N"));
            EfrPort = FreePort();
            StartEfr();
            var data = HostData.Load(Path.Combine(Here, "data.json"));
            // Every terminal gets a free port before the host is built from this data.
            data.Terminals.ForEach(t => t.Port = FreePort());
            Host = new InMemoryHost(data, Directory, TextWriter.Null);
            Host.Install();
            Host.ServeExternalOperations();
            // A till that was set up before: the config already points at the EFR service.
            File.WriteAllText(Path.Combine(Host.GetConfigsDirectoryPath(), "config.xml"),
                $"<config><Host>localhost</Host><Port>{EfrPort}</Port></config>");
            Plugin = new EfstaFrPlugin();
            Host.LogOn(data.Users[0]);
            CashRegister = Host.CreateCashRegister("EFSTA [FR]", new CashRegisterInfo { Id = Guid.NewGuid(), Name = "Till register", Number = 1 },
                Settings(("Host", "localhost"), ("Port", EfrPort), ("SIRET", "12345678900012")));
            // Opens a shift so the register accepts cheques.
            Host.OpenShift(CashRegister);
        }

        public static string Here => AppDomain.CurrentDomain.BaseDirectory;
        public string Directory { get; }
        public int EfrPort { get; }
        public InMemoryHost Host { get; }
        public IFrontPlugin Plugin { get; }
        public ICashRegister CashRegister { get; }
        public List<string> EfrLines { get; } = new List<string>();

        public static int FreePort()
        {
            // Port 0 lets the system pick a free loopback port, which is read back and released at
            // once.
            var listener = new TcpListener(IPAddress.Loopback, 0);
            listener.Start();
            var port = ((IPEndPoint)listener.LocalEndpoint).Port;
            listener.Stop();
            return port;
        }

        /// <summary>
        /// Values are turned into strings with the invariant culture; Single() requires the host to
        /// have exactly one cash register factory.
        /// </summary>
        public CashRegisterSettings Settings(params (string Name, object Value)[] values) =>
            InMemoryHost.Settings(Host.CashRegisterFactories.Single(), values.Select(v => (v.Name, Convert.ToString(v.Value, CultureInfo.InvariantCulture))).ToArray());

        /// <summary>Starts the EFR stand-in; what it prints, one line a request, goes to EfrLines.</summary>
        public void StartEfr()
        {
            _efr = Process.Start(new ProcessStartInfo("mono", $"\"{Path.Combine(Here, "Efr.exe")}\" {EfrPort}")
            {
                UseShellExecute = false,
                RedirectStandardOutput = true
            });
            var ready = new ManualResetEventSlim();
            // A null Data marks the end of the stream. Every line is added under the EfrLines
            // lock, which readers also take, and the first line signals that the process is up.
            _efr.OutputDataReceived += (s, e) =>
            {
                if (e.Data == null) return;
                lock (EfrLines) EfrLines.Add(e.Data);
                ready.Set();
            };
            _efr.BeginOutputReadLine();
            // The fixture fails if nothing is printed within 30 seconds.
            Assert.True(ready.Wait(TimeSpan.FromSeconds(30)), "The EFR stand-in did not start.");
        }

        public void StopEfr()
        {
            _efr.Kill();
            _efr.WaitForExit();
        }

        /// <summary>Waits until the EFR stand-in has printed a line that holds the text.</summary>
        public string WaitForEfr(string text, int seconds = 40)
        {
            // Polls every 100 ms, so the default of 40 seconds means 400 checks. It returns the
            // first matching line, which can be one printed during an earlier test.
            for (var i = 0; i < seconds * 10; i++)
            {
                lock (EfrLines)
                {
                    var line = EfrLines.FirstOrDefault(l => l.Contains(text));
                    if (line != null) return line;
                }
                Thread.Sleep(100);
            }
            throw new TimeoutException($"The EFR stand-in never printed \"{text}\".");
        }

        public int EfrCount(string text)
        {
            lock (EfrLines) return EfrLines.Count(l => l.Contains(text));
        }

        /// <summary>A new open order at table 1, paid in full by the given payments.</summary>
        public Order NewOrder(IEnumerable<IOrderRootItem> items, params (string Type, decimal Sum)[] payments)
        {
            // Each order goes into the host's data at the first table of the first section; only
            // payments named Cash count as cash and can show change.
            var order = new Order
            {
                Number = Interlocked.Increment(ref _orderNumber),
                Tables = { Host.Data.Sections[0].Tables[0] },
                Items = items.ToList(),
                Payments = payments.Select(p => new PaymentItem
                {
                    Sum = p.Sum,
                    Type = new PaymentType { Name = p.Type, IsCash = p.Type == "Cash", CanDisplayChange = p.Type == "Cash" }
                }).ToList()
            };
            Host.Data.Orders.Add(order);
            return order;
        }

        /// <summary>
        /// A null tax leaves the line without a tax percent, as the couvert test relies on.
        /// </summary>
        public static ProductItem Product(string name, decimal amount, decimal price, decimal? tax, params ModifierItem[] modifiers) =>
            new ProductItem { Product = new Product { Name = name }, Amount = amount, Price = price, TaxPercent = tax, AssignedModifiers = modifiers.ToList() };

        public static ModifierItem Modifier(string name, decimal amount, decimal price, decimal? tax) =>
            new ModifierItem { Product = new Product { Name = name }, Amount = amount, Price = price, TaxPercent = tax };

        public void Dispose()
        {
            Plugin.Dispose();
            Host.Dispose();
            StopEfr();
        }
    }
}
