/*
 * Starts the plugin in its constructor and stops it in Dispose. Construction installs a shared
 * synchronization context, builds the dependency container, checks versions, records a start audit
 * event, configures the cached request service and checks the license before telling the host that
 * startup succeeded. Any exception in these steps becomes an error message, a log entry and a host
 * shutdown instead of escaping the constructor. Dispose records a stop audit event and then
 * disposes the container through the subscription set.
 */
using System;
using System.Reactive.Disposables;
using System.Threading;
using Microsoft.Extensions.DependencyInjection;
using Brarovo.Front.Api.Attributes;
using Brarovo.Front.Api.EfstaFr.Extension;
using Brarovo.Front.Api.EfstaFr.Interfaces;
using Brarovo.Front.Api.EfstaFr.Resources;
using Brarovo.Front.Api.EfstaFr.Service.Project;
using Brarovo.Front.Api.EfstaFr.Service.Project.EfstaFrProtocol;
using Brarovo.Front.Api.EfstaFr.Service.Project.Infrastructure;
using Brarovo.Front.Api.EfstaFr.Service.Project.Validators;
using Brarovo.Front.Api.Exceptions;

namespace Brarovo.Front.Api.EfstaFr
{
    [PluginLicenseModuleId(EfstaFrPlugin.ModuleId)]
    public sealed class EfstaFrPlugin : IFrontPlugin
    {
        /// <summary>
        /// Идентификатор модуля.
        /// </summary>
        internal const Int32 ModuleId = 21041818;

        /// <summary>
        /// One context kept for the plugin's lifetime; the constructor installs it on the thread
        /// that creates the plugin.
        /// </summary>
        internal static readonly SynchronizationContext MainSynchronizationContext = new SynchronizationContext();

        private readonly IServiceProvider _serviceProvider;
        private readonly ICachedAPIRequestService _cachedAPIRequestService;
        private readonly ICheckVersions _checkVersions;
        /// <summary>
        /// Initialized inline, so it is not null in Dispose even when the constructor failed;
        /// disposing it disposes the container.
        /// </summary>
        private readonly CompositeDisposable _subscriptions = new CompositeDisposable();

        public EfstaFrPlugin()
        {
            try
            {
                // Set before the container is built, so code running on this thread while services
                // are created finds it as the current context.
                SynchronizationContext.SetSynchronizationContext(MainSynchronizationContext);
                var container = new DIContainer();
                _serviceProvider = container.Services;
                _checkVersions = _serviceProvider.GetRequiredService<ICheckVersions>();
                _cachedAPIRequestService = _serviceProvider.GetRequiredService<ICachedAPIRequestService>();
                // The container is added only after both services resolve; if resolution throws,
                // Dispose does not dispose it.
                _subscriptions.Add(container);
                _checkVersions.Check();
                _cachedAPIRequestService.RegisterAudit(AuditEvent.PluginStarted, null);
                _cachedAPIRequestService.Configure();
                // A false result is thrown and handled by the catch blocks below, which shut the
                // plugin down.
                if (!LicenseValidator.IsLicenseValid())
                {
                    throw new PluginSettingsException(EfstaFrResources.DeveloperLicenseIsNotSupported);
                }
                PluginContext.Operations.AddNotificationMessage(
                    EfstaFrResources.PluginStartedSuccessfully + " " + GlobalConst.NamePlugin,  GlobalConst.NamePlugin);
                PluginLog.DebugInfo(PluginContext.Log, $"Plugin {GlobalConst.NamePlugin} started successfully");
            }
            catch (LicenseRestrictionException e)
            {
                PluginContext.Operations.AddErrorMessage(
                    EfstaFrResources.PluginFailedToStart + " " + GlobalConst.NamePlugin, GlobalConst.NamePlugin);
                PluginLog.DebugError(PluginContext.Log, "Plugin not started", e);
                // Only asks the host to shut down; the constructor still returns normally.
                PluginContext.Shutdown();
            }
            catch (PaymentSystemRegistrationException e)
            {
                PluginContext.Operations.AddErrorMessage(
                    EfstaFrResources.PluginFailedToStart + " " + GlobalConst.NamePlugin, GlobalConst.NamePlugin);
                PluginLog.DebugError(PluginContext.Log, "Plugin not started", e);
                PluginContext.Shutdown();
            }
            catch (Exception e)
            {
                PluginContext.Operations.AddErrorMessage(
                    EfstaFrResources.PluginFailedToStart + " " + GlobalConst.NamePlugin, GlobalConst.NamePlugin);
                PluginLog.DebugError(PluginContext.Log, "Plugin not started", e);
                PluginContext.Shutdown();
            }
        }

        public void Dispose()
        {
            try
            {
                // The null-conditional call covers a constructor that failed before this service
                // was resolved.
                _cachedAPIRequestService?.RegisterAudit(AuditEvent.PluginStopped, null);
                _subscriptions.Dispose();
            }
            catch (Exception e)
            {
                PluginLog.DebugError(PluginContext.Log, e);
            }
        }
    }
}
