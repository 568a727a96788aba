// The host's part and no more: loads the plug-in assembly, creates its IFrontPlugin the way the till
// does (by the interface), and plays the cashier's actions of a script against the in-memory host.
//
//   mono Example.exe DATA.json SCRIPT.txt [--dir FOLDER]
//
// Each script line is one action; '#' starts a comment. Answers to the prompts an action shows are
// given before it with "answer TEXT" (yes, no, ok, cancel or typed text).
using System;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Threading;
using Brarovo.Front.Api;
using Brarovo.Front.Api.Data.Device;
using Brarovo.Front.Api.Data.Orders;
using Brarovo.Front.Api.Data.Organization;
using Brarovo.Front.Api.Devices;
using Brarovo.Front.Api.Host;
using Newtonsoft.Json;

/// <summary>
/// Drives one run: Main builds the in-memory host and the plug-in, then passes each script line in
/// order to Play. The three static fields are shared state: Main sets the host and plug-in, and the
/// "register" action sets the cash register.
/// </summary>
internal static class Program
{
    private static InMemoryHost _host;
    private static IFrontPlugin _plugin;
    /// <summary>
    /// Only a "register" line sets this. Actions that use it before one has run throw
    /// NullReferenceException, which Main's catch reports as that line's failure.
    /// </summary>
    private static ICashRegister _cashRegister;

    /// <summary>
    /// Needs the data file in args[0] and the script in args[1]. Returns 1 when the host reports a
    /// shutdown request by the end of the run, otherwise 0.
    /// </summary>
    private static int Main(string[] args)
    {
        var here = AppDomain.CurrentDomain.BaseDirectory;
        var data = HostData.Load(args[0]);
        // "--dir" is read only as the third argument with the folder as the fourth. For example,
        // "DATA.json SCRIPT.txt --dir out" uses "out"; in any other position the flag is ignored
        // and the "efsta-example" folder under the temp path is used.
        var dir = args.Length > 3 && args[2] == "--dir" ? args[3] : Path.Combine(Path.GetTempPath(), "efsta-example");
        // CreateDirectory does nothing when the folder already exists, so later runs reuse it.
        Directory.CreateDirectory(dir);

        // AppendText keeps what earlier runs in the same folder wrote to plugin.log and adds to
        // the end.
        _host = new InMemoryHost(data, dir, Console.Out) { LogOutput = File.AppendText(Path.Combine(dir, "plugin.log")) };
        _host.Install();
        // The data turns this on by giving the current terminal a port above zero; 0 leaves it
        // off.
        if (_host.CurrentTerminal.Port > 0)
        {
            _host.ServeExternalOperations();
        }

        Console.WriteLine($"Host: terminal {_host.CurrentTerminal.Name}{(_host.TerminalSettings.IsMainTerminal ? " (main)" : "")}, data in {dir}");
        // The plug-in is looked for next to the executable, not in the working directory.
        var pluginAssembly = Assembly.LoadFrom(Path.Combine(here, "Brarovo.Front.Api.EfstaFr.dll"));
        Type[] types;
        // When some types cannot load, GetTypes throws. The exception's Types array still holds
        // the loaded types, with null in place of each failed one, so the nulls are dropped and
        // the search below runs over what did load.
        try { types = pluginAssembly.GetTypes(); }
        catch (ReflectionTypeLoadException e) { types = e.Types.Where(t => t != null).ToArray(); } // WPF is not there under Mono
        // Single throws unless exactly one concrete type in the assembly implements IFrontPlugin.
        var pluginType = types.Single(t => typeof(IFrontPlugin).IsAssignableFrom(t) && !t.IsAbstract);
        // CreateInstance needs a public parameterless constructor on that type.
        _plugin = (IFrontPlugin)Activator.CreateInstance(pluginType);

        // Everything from the first '#' on is cut, then the line is trimmed, and empty results are
        // skipped. For example, "  pay 12  # first" becomes "pay 12". A '#' can therefore never be
        // part of an action's text.
        foreach (var line in File.ReadAllLines(args[1]).Select(l => l.Split('#')[0].Trim()).Where(l => l.Length > 0))
        {
            // Checked before each line, so once a shutdown is requested the remaining lines are
            // not played.
            if (_host.ShutdownRequested) break;
            // Answer lines are not echoed; they only queue input for a later action.
            if (!line.StartsWith("answer")) Console.WriteLine($"> {line}");
            try
            {
                Play(line);
            }
            catch (Exception e)
            {
                // A failing line is reported and the script goes on with the next line.
                Console.WriteLine($"Host: {e.GetType().Name}: {e.Message}");
            }
        }

        // The log writer is closed first, then the host.
        _host.LogOutput.Dispose();
        _host.Dispose();
        return _host.ShutdownRequested ? 1 : 0;
    }

    /// <summary>
    /// int.Parse throws FormatException on text that is not a whole number. Single throws when no
    /// order, or more than one order, in the data has that number.
    /// </summary>
    private static Order OrderNumber(string number) => _host.Data.Orders.Single(o => o.Number == int.Parse(number));

    /// <summary>
    /// The first word picks the action and rest is the other words rejoined with single spaces. For
    /// example, "logon Head Cashier" gives the action "logon" and rest "Head Cashier". A doubled
    /// space yields an empty word, which keeps a space in rest.
    /// </summary>
    private static void Play(string line)
    {
        var words = line.Split(' ');
        var rest = string.Join(" ", words.Skip(1));
        switch (words[0])
        {
            case "answer":
                // Answers are queued before the action whose prompts take them, so in the script
                // they must come before that action.
                _host.ViewManager.Answers.Enqueue(rest);
                break;
            case "logon":
                _host.LogOn(_host.Data.Users.Single(u => u.Name == rest));
                break;
            case "register": // register Host=127.0.0.1 Port=5618 ...: the cash register of the plug-in's factory
                var factory = _host.CashRegisterFactories.Single();
                // Each word after the action is split at '=' into a name and value pair, so
                // "Port=5618" gives ("Port", "5618"). Single above requires exactly one registered
                // factory.
                var settings = InMemoryHost.Settings(factory, words.Skip(1).Select(w => w.Split('=')).Select(p => (p[0], p[1])).ToArray());
                // Each register line makes a new Guid, so every run of it creates a register with
                // a different device id.
                _cashRegister = _host.CreateCashRegister(factory.FactoryCode, new CashRegisterInfo { Id = Guid.NewGuid(), Name = "Till register", Number = 1 }, settings);
                Console.WriteLine($"Host: {factory.Description} register: {Describe(_cashRegister.GetDeviceInfo())}");
                break;
            case "status":
                // The status part prints only whether GetCashRegisterStatus returned an object
                // (True or False), not its contents.
                Console.WriteLine($"Host: {Describe(_cashRegister.GetDeviceInfo())}; driver: {JsonConvert.SerializeObject(_cashRegister.GetCashRegisterDriverParameters())}; query: {JsonConvert.SerializeObject(_cashRegister.GetQueryInfo())}; status: {_cashRegister.GetCashRegisterStatus(new Brarovo.Front.Api.Data.Device.Tasks.GetCashRegisterStatusTask()) != null}");
                break;
            case "stop-register":
                _cashRegister.RemoveDevice();
                Console.WriteLine($"Host: {Describe(_cashRegister.GetDeviceInfo())}");
                break;
            case "open-shift":
                Done(_host.OpenShift(_cashRegister));
                break;
            case "pay":
                Done(_host.DoCheque(_cashRegister, OrderNumber(rest)));
                break;
            case "refund":
                Done(_host.DoCheque(_cashRegister, OrderNumber(rest), isRefund: true));
                break;
            case "refund-past":
                Done(_host.DoCheque(_cashRegister, OrderNumber(rest), isRefund: true, pastOrder: true));
                break;
            case "x-report":
                Done(_host.XReport(_cashRegister));
                break;
            case "z-report":
                Done(_host.ZReport(_cashRegister));
                break;
            case "drawer":
                _cashRegister.OpenDrawer(_host.CurrentUser, _host.ViewManager);
                break;
            case "pay-in":
                Done(_host.PayIn(_cashRegister, decimal.Parse(rest, CultureInfo.InvariantCulture)));
                break;
            case "pay-out":
                Done(_host.PayOut(_cashRegister, decimal.Parse(rest, CultureInfo.InvariantCulture)));
                break;
            case "bill":
                _host.Bill(OrderNumber(rest));
                break;
            case "cancel-bill":
                _host.CancelBill(OrderNumber(rest));
                break;
            case "delete-order":
                _host.DeleteOrder(OrderNumber(rest));
                break;
            case "storno":
                _host.StornOrder(OrderNumber(rest));
                break;
            case "split":
                _host.SplitOrder(OrderNumber(rest));
                break;
            case "delete-items": // delete-items ORDER printed|unprinted
                var order = OrderNumber(words[1]);
                // Only the order's first item is passed, whether or not it is already deleted.
                // Only the exact word "printed" sets the flag; any other word counts as unprinted.
                _host.DeleteItems(order, order.Items.Take(1).ToList(), words[2] == "printed");
                break;
            case "restaurant": // restaurant Property=value ...
                // The JSON round trip builds a separate Restaurant, so the host's current one is
                // left untouched until ChangeRestaurant gets the edited copy.
                var restaurant = JsonConvert.DeserializeObject<Restaurant>(JsonConvert.SerializeObject(_host.Restaurant));
                foreach (var pair in words.Skip(1).Select(w => w.Split('=')))
                    typeof(Restaurant).GetProperty(pair[0]).SetValue(restaurant, pair[1].Replace('_', ' '));
                _host.ChangeRestaurant(restaurant);
                break;
            case "rename-terminal":
                _host.RenameTerminal(_host.CurrentTerminal, rest);
                break;
            case "culture":
                _host.ChangeCulture(CultureInfo.GetCultureInfo(rest));
                Console.WriteLine($"Host: thread culture {Thread.CurrentThread.CurrentCulture.Name}, UI culture {Thread.CurrentThread.CurrentUICulture.Name}");
                break;
            case "toggle":
                // Single requires the plug-in to have registered exactly one toggle button.
                var button = _host.ToggleButtons.Single();
                _host.Toggle(button.Caption);
                // IsChecked is read after Toggle, so this prints the state the click produced.
                Console.WriteLine($"Host: \"{button.Caption}\" is {(button.IsChecked ? "on" : "off")}");
                break;
            case "closed-order-button":
                var closed = OrderNumber(rest);
                // The button gets the host's first cash register, which need not be the one the
                // "register" action made.
                _host.ClosedOrderButtons.Single().Action((_host.ViewManager, closed, _host.CashRegisters.First()));
                break;
            case "past-order-button":
                var past = OrderNumber(rest);
                // The past order carries only the id and number of the matching order.
                _host.PastOrderButtons.Single().Action((_host.ViewManager, new PastOrder { OrderId = past.Id, Number = past.Number }));
                break;
            case "printer": // printer Bill|Receipt|Report on|off
                // The property is found by name: "printer Bill off" reads BillPrinter. Any word
                // other than "on" makes that printer unavailable.
                var printer = (Brarovo.Front.Api.Data.Print.PrinterQueueRef)typeof(InMemoryHost).GetProperty(words[1] + "Printer").GetValue(_host);
                printer.Available = words[2] == "on";
                break;
            case "wait":
                // The seconds use a dot as the decimal point whatever the culture, so "wait 1.5"
                // sleeps one and a half seconds.
                Thread.Sleep(TimeSpan.FromSeconds(double.Parse(rest, CultureInfo.InvariantCulture)));
                break;
            case "stop":
                // Only the plug-in is disposed; the script goes on, and later lines still run
                // against the same host and register.
                _plugin.Dispose();
                break;
            default:
                // Main's catch prints this, and the next line runs.
                throw new ArgumentException($"Unknown action \"{words[0]}\".");
        }
    }

    /// <summary>
    /// Shows the state and comment, for example "Running (ready)".
    /// </summary>
    private static string Describe(DeviceInfo info) => $"{info.State} ({info.Comment})";

    /// <summary>
    /// A "-" is printed when the result has no document number.
    /// </summary>
    private static void Done(Brarovo.Front.Api.Data.Device.Results.CashRegisterResult result) =>
        Console.WriteLine($"Host: done; document number {result.DocumentNumber?.ToString() ?? "-"}");
}
