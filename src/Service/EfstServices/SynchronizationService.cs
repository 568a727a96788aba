/*
 * Keeps the EFR host and port the same on the terminals of the current group. Start checks whether
 * this terminal is the main one. The main terminal serves its address through an external
 * operation, and pushes it to the other terminals at startup, on every address change and on
 * terminal notifications. Any other terminal first pulls the address from the main terminal, then
 * accepts pushes through its own external operation. Each role gathers its registrations in one
 * disposable, which Stop releases.
 */
using System;
using System.Linq;
using System.Reactive;
using System.Reactive.Concurrency;
using System.Reactive.Disposables;
using System.Reactive.Linq;
using Brarovo.Front.Api.Data.Organization;
using Brarovo.Front.Api.EfstaFr.Interfaces;
using Brarovo.Front.Api.EfstaFr.Service.Project.Helpers;
using Brarovo.Front.Api.Exceptions;

namespace Brarovo.Front.Api.EfstaFr.Service.EfstServices
{
    class SynchronizationService : IHostedService
    {
        IConfigService _configService;
        IPluginContextWrapper _pluginContextWrapper;
        /// <summary>
        /// Holds the registrations made by Start for the chosen role. It is null until Start runs,
        /// which is why Stop uses the null-conditional call.
        /// </summary>
        IDisposable _subscription;

        const string ServiceName = "EfstaService";
        const string GetEfrAddressMethodName = "GetEfrAddress";
        const string SetEfrAddressMethodName = "SetEfrAddress";

        public SynchronizationService(IConfigService configService, IPluginContextWrapper pluginContextWrapper)
        {
            _configService = configService;
            _pluginContextWrapper = pluginContextWrapper;
        }

        /// <summary>
        /// Read fresh on each access. Start uses it once to pick the role.
        /// </summary>
        IHostTerminalSettings HostTerminal => _pluginContextWrapper.Operation.GetHostTerminalSettings();

        IDisposable SubscribeAsServer()
        {
            var subscription = new CompositeDisposable();

            // Lets other terminals ask for the address. Each reply reads the config at the time of
            // the call.
            subscription.Add(PluginContext.Operations.RegisterExternalOperation<Unit, (string Host, int Port)>(
                ServiceName,
                GetEfrAddressMethodName,
                _ => GetEfrAddress()));

            // Change events are observed on the task pool, so sends run away from the thread that
            // raised the event. StartWith holds the address read while this method runs, so the
            // slaves receive it as soon as the subscription starts, before any change.
            subscription.Add(
                // Server address changed
                Observable.FromEventPattern<(string Host, int Port)>(
                              handler => _configService.EfrAddressChanged += handler,
                              handler => _configService.EfrAddressChanged -= handler,
                              TaskPoolScheduler.Default)
                          .Select(e => e.EventArgs)
                          // Start with the current address
                          .StartWith(GetEfrAddress())
                          // Send new server address to all other terminals
                          .Subscribe(SendEfrAddressToAll));

            // Each change notice for a terminal other than the main one triggers a send of the
            // address as read at that moment.
            subscription.Add(
                // Detect new slave terminals
                PluginContext.Notifications.TerminalChanged
                             .Select(e => e.Entity)
                             .Where(terminal => !Equals(terminal, RestaurantHelpers.CurrentGroup.MainTerminal))
                             // Send EFR address
                             .Subscribe(terminal => SendEfrAddressTo(terminal, GetEfrAddress())));

            return subscription;
        }

        static void SendEfrAddressToAll((string Host, int Port) efrAddress)
        {
            // The main terminal is filtered out, so it never calls SetEfrAddress, which only
            // client terminals register.
            var slaveTerminals = PluginContext.Operations
                                              .GetTerminalsGroupTerminals(RestaurantHelpers.CurrentGroup)
                                              .Where(terminal => !Equals(terminal, RestaurantHelpers.CurrentGroup.MainTerminal));

            // A failed send to one terminal is logged inside SendEfrAddressTo, so the loop still
            // reaches the rest.
            foreach (var terminal in slaveTerminals)
            {
                SendEfrAddressTo(terminal, efrAddress);
            }
        }

        static void SendEfrAddressTo(ITerminal terminal, (string Host, int Port) efrAddress)
        {
            // Only ExternalOperationFailedException is caught below. A null terminal and other
            // errors propagate to the caller.
            if (terminal == null) throw new ArgumentNullException(nameof(terminal));

            try
            {
                PluginContext.Operations.CallExternalOperation<(string Host, int Port), Unit>(
                    EfstaFrPlugin.ModuleId,
                    ServiceName,
                    SetEfrAddressMethodName,
                    efrAddress,
                    terminal);
            }
            catch (ExternalOperationFailedException ex)
            {
                PluginContext.Log.Warn($"Couldn't send EFR address to the terminal {terminal.Name} ({terminal.Id}): {ex.Message}");
            }
        }

        (string Host, int Port) GetEfrAddress()
        {
            return (_configService.Config.Host, _configService.Config.Port);
        }

        internal IDisposable SubscribeAsClient()
        {
            // The address is pulled before SetEfrAddress is registered. With no main terminal, or
            // a failed call, the current config stays as it is.
            TryUpdateEfrAddressFromMainTerminal();

            var subscription = new CompositeDisposable();

            subscription.Add(
                // Register an operation to allow the main terminal to set the EFR address
                PluginContext.Operations.RegisterExternalOperation<(string Host, int Port), Unit>(
                    ServiceName,
                    SetEfrAddressMethodName,
                    call =>
                    {
                        // call.Item1 holds the tuple sent by the main terminal.
                        _configService.UpdateEfrAddress(call.Item1.Host, call.Item1.Port, "main terminal (set)");
                        return Unit.Default;
                    }));

            return subscription;
        }

        void TryUpdateEfrAddressFromMainTerminal()
        {
            var mainTerminal = RestaurantHelpers.CurrentGroup.MainTerminal;

            if (mainTerminal == null) return;

            try
            {
                var (host, port) = PluginContext.Operations.CallExternalOperation<Unit, (string Host, int Port)>(
                    EfstaFrPlugin.ModuleId,
                    ServiceName,
                    GetEfrAddressMethodName,
                    Unit.Default,
                    mainTerminal);


                _configService.UpdateEfrAddress(host, port, "main terminal (get)");
            }
            catch (ExternalOperationFailedException ex)
            {
                PluginContext.Log.Warn($"Couldn't get EFR address from the terminal {mainTerminal.Name} ({mainTerminal.Id}): {ex.Message}");
            }
        }

        public void Start()
        {
            // The role is chosen once, here. Changing it takes Stop followed by another Start.
            if (!HostTerminal.IsMainTerminal)
            {
                // The returned subscriptions are kept until Stop disposes them.
                _subscription = SubscribeAsClient();
            }
            else
            {
                _subscription = SubscribeAsServer();
            }
        }

        public void Stop()
        {
            // Disposes every registration and subscription that was added for the role.
            _subscription?.Dispose();
        }
    }
}
