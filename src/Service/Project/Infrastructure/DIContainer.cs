/*
 * Builds the plugin's dependency-injection container. The interfaces are bound as singletons, two
 * hosted services are added, the provider is built, and the hosted services are started from the
 * constructor. Dispose reverses this by stopping the host first and then disposing the provider,
 * so one instance of each service lives as long as the container.
 */
using Microsoft.Extensions.DependencyInjection;
using System;
using Brarovo.Front.Api.EfstaFr.Extension;

namespace Brarovo.Front.Api.EfstaFr.Service.Project.Infrastructure
{
    internal class DIContainer : IDisposable
    {
        /// <summary>
        /// Owns the singletons it creates; disposing it disposes those among them that implement
        /// IDisposable.
        /// </summary>
        internal readonly ServiceProvider Services;
        private readonly ILog _log = PluginContext.Log;

        internal DIContainer()
        {
            var collection = new ServiceCollection();
            RegisterServices(collection);
            Services = collection.BuildServiceProvider();
            // Starting needs the finished provider, so it has to come after BuildServiceProvider.
            AppHostExtension.StartHost(Services);
        }

        private void RegisterServices(IServiceCollection services)
        {
            services.AddSingleton<Interfaces.IPrintFiscalChequeButton, Helpers.PrintFiscalChequeButton>();
            services.AddSingleton<Interfaces.ICachedAPIRequestService, EfstServices.CachedAPIRequestService>();
            services.AddSingleton<Devices.IChequeTaskProcessor, ChequeTaskProcessors.EfstaFrChequeTaskProcessor>();
            services.AddSingleton<Interfaces.IPrintDocumentGenerator, Helpers.PrintDocumentGenerator>();
            services.AddSingleton<Interfaces.IPluginContextWrapper, PluginContextWrapper>();
            services.AddSingleton<Interfaces.ITransactionFactory, EfstaFrProtocol.TransactionFactory>();
            services.AddSingleton<Interfaces.IExternalOperation, Helpers.ExternalOperation>();
            services.AddSingleton<Devices.ICashRegisterFactory, CashRegisterFactories.EfstaFrFactory>();
            services.AddSingleton<CashRegisterFactories.ISettingsHelpers, Interfaces.SettingsHelpers>();
            services.AddSingleton<Interfaces.IEfstaAPIService, EfstServices.EfstaAPIService>();
            services.AddSingleton<Interfaces.ICashierManager, CashierManager>();
            services.AddSingleton<Interfaces.IPrintDocument, PrintDocument>();
            services.AddSingleton<Interfaces.IConfigService, EfstServices.ConfigService>();
            services.AddSingleton<Interfaces.ICheckVersions, EfstServices.CheckVersions>();
            services.AddSingleton<Interfaces.IOrderHelpers, Helpers.OrderHelpers>();
            services.AddSingleton<Interfaces.ICacheService, EfstServices.CacheService>();
            services.AddSingleton<Interfaces.IAboutViewer, Ui.AboutViewer>();
            services.AddSingleton<Interfaces.IBtnHelpers, Helpers.BtnHelpers>();
            services.AddSingleton<Interfaces.IStorage, LocalStorage.Storage>();
            // Subscription's constructor takes several of the singletons registered above, so they
            // must all stay registered for it to be built.
            AppHostExtension.AddHostedService<EfstServices.SynchronizationService>(services);
            AppHostExtension.AddHostedService<Subscription>(services);
        }

        public void Dispose()
        {
            // Each step has its own try, so a failure while stopping the host is logged and the
            // provider is still disposed.
            try
            {
                AppHostExtension.StopHost(Services);
            }
            catch (Exception ex)
            {
                _log.DebugError(ex);
            }

            try
            {
                // Disposed after stopping, so hosted services shut down while the services they
                // use are still alive.
                Services.Dispose();
            }
            catch (Exception ex)
            {
                _log.DebugError(ex);
            }
        }
    }
}
