/*
 * Exposes the host's static plugin context services as virtual instance properties, read on each
 * access, so they can be injected and overridden.
 */
using Brarovo.Front.Api.EfstaFr.Interfaces;

namespace Brarovo.Front.Api.EfstaFr.Service.Project
{
    internal class PluginContextWrapper : IPluginContextWrapper
    {
        public virtual ILog Log => PluginContext.Log;

        public virtual IOperationService Operation => PluginContext.Operations;

        public virtual IPluginIntegrationService Integration => PluginContext.Integration;

        public virtual INotificationService Notification => PluginContext.Notifications;
    }
}
