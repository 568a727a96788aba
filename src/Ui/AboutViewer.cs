/*
 * Shows an about window with the app, plugin and EfrState versions as a modal dialog owned by the
 * host's main window. Show reads the state on the caller's thread while updating the progress
 * message, then runs the window on a separate STA thread and blocks on Join until that thread
 * ends. The window thread uses its own dispatcher, builds the window and view, shows the dialog
 * and shuts the dispatcher down on close. If the host window cannot be found, the thread exits
 * without showing anything and Show returns at once.
 */
using System;
using System.Diagnostics;
using System.Linq;
using System.Threading;
using System.Windows.Controls;
using System.Windows.Interop;
using System.Windows.Threading;
using Brarovo.Front.Api.EfstaFr.Interfaces;
using Brarovo.Front.Api.EfstaFr.Resources;
using Brarovo.Front.Api.EfstaFr.Service.Project.EfstaFrProtocol;
using Brarovo.Front.Api.EfstaFr.Service.Project.Helpers;
using Brarovo.Front.Api.UI;

namespace Brarovo.Front.Api.EfstaFr.Ui
{
    /// <summary>
    /// Initializes and shows an <see cref="AboutView"/> as a modal window.
    /// </summary>
    internal class AboutViewer : IAboutViewer
    {
        private readonly IEfstaAPIService _efstaAPIService;
        private readonly IConfigService _configService;

        /// <summary>
        /// Prefix placed before the stored app version in the view.
        /// </summary>
        private const string LAST_VERSION_COMPANY_NAME = "Talrodex";

        public AboutViewer(IConfigService configService, IEfstaAPIService efstaAPIService)
        {
            _efstaAPIService = efstaAPIService;
            _configService = configService;
        }

        /// <summary>
        /// Opens the modal window about and waits till it's closed.
        /// </summary>
        /// <param name="vm">The view manager to show in-progress messages.</param>
        public void Show(IViewManager vm)
        {
            if (vm == null)
            {
                throw new ArgumentNullException(nameof(vm));
            }

            vm.ChangeProgressBarMessage("Reading EFR state...");
            // Stays null if reading fails; the view then shows the unavailable text instead of
            // aborting.
            EfrState efrState = null;
            try
            {
                efrState = _efstaAPIService.GetEfrState(true);
            }
            catch (Exception e)
            {
                Log.Error("Couldn't get EFR state. " + e.GetType().FullName + ": " + e.Message);
            }
            vm.ChangeProgressBarMessage("Waiting for the modal window to open...");

            var t = new Thread(EntryPoint);
            // WPF windows need a single-threaded apartment, so the state must be set before Start.
            t.SetApartmentState(ApartmentState.STA);
            // The state is passed as the thread argument and cast back in EntryPoint.
            t.Start(efrState);
            PluginContext.Log.Info("Opened about window");
            vm.ChangeProgressBarMessage("Waiting for the modal window to close");
            // Blocks the caller until the dialog closes or the window thread exits early.
            t.Join();
            PluginContext.Log.Info("Closed about window");
        }

        private void EntryPoint(object args)
        {
            var efrState = (EfrState) args;
            // Dispatcher.CurrentDispatcher creates a dispatcher for this new thread; unhandled UI
            // exceptions on it are logged.
            Dispatcher.CurrentDispatcher.UnhandledException += (s, e) =>
                PluginContext.Log.Error("Unhandled exception in the UI thread", e.Exception);

            var window = CreateChildWindow();
            if (window == null)
            {
                return;
            }
            window.Content = CreateView(efrState);
            window.ShowDialog();
            // Ends the dispatcher so the thread can finish and the Join in Show returns.
            window.Dispatcher.InvokeShutdown();
        }

        private System.Windows.Window CreateChildWindow()
        {
            var mainWindow = TryFindBraratroFrontWindow();
            if (mainWindow == null)
            {
                return null;
            }
            var child = new System.Windows.Window
            {
                SizeToContent = System.Windows.SizeToContent.WidthAndHeight,
                WindowStyle = System.Windows.WindowStyle.None,
                ResizeMode = System.Windows.ResizeMode.NoResize,
                Title = "About EFR",
                ShowActivated = true,
                ShowInTaskbar = false,
                WindowStartupLocation = System.Windows.WindowStartupLocation.CenterOwner
            };
            var handle = new System.Windows.Interop.WindowInteropHelper(child);
            // Setting the owner lets CenterOwner place the dialog over the host window.
            handle.Owner = mainWindow.Value;
            return child;
        }

        private UserControl CreateView(EfrState efrState)
        {
            return new AboutView
            {
                txtAppVersionLabel = {Text = EfstaFrResources.AppVersion},
                txtAppVersion = {Text = LAST_VERSION_COMPANY_NAME + " " + _configService.Config.LastAppVersion},
                txtPluginVersionLabel = {Text = EfstaFrResources.PluginVersion},
                txtPluginVersion = {Text = _configService.Config.LastPluginVersion},
                txtEfrVersionLabel = {Text = EfstaFrResources.EfrVersion},
                txtEfrVersion = {Text = efrState?.Version ?? EfstaFrResources.EfrUnavailable},
                txtEfrCertificate = {Text = EfstaFrResources.EfrCertificat},
            };
        }

        private IntPtr? TryFindBraratroFrontWindow()
        {
            // Exactly one matching process is required; zero or several are logged and yield null,
            // so no window is shown.
            var processes = Process.GetProcessesByName("braratroFront.Net");
            if (processes.Length != 1)
            {
                PluginContext.Log.Warn($"There are {processes.Length} processes with name braratroFront.Net");
                return null;
            }
            var main = processes.Single();
            return main.MainWindowHandle;
        }
    }
}
