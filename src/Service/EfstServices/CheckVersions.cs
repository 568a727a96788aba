/*
 * Detects that the host application or plugin version differs from the last recorded one and
 * registers an audit for each side that changed, using the major event when the major number
 * differs or a version can't be parsed, else the minor one. Both audits are registered before the
 * current versions are saved, so each change is reported once.
 */
using Brarovo.Front.Api.EfstaFr.Interfaces;
using Brarovo.Front.Api.EfstaFr.Service.Project.EfstaFrProtocol;
using Brarovo.Front.Api.EfstaFr.Service.Project.Helpers;

namespace Brarovo.Front.Api.EfstaFr.Service.EfstServices
{
    internal class CheckVersions : ICheckVersions
    {
        public CheckVersions(IConfigService configService, ICachedAPIRequestService cachedAPIRequestService)
        {
            _cachedAPIRequestService = cachedAPIRequestService;
            _configService = configService;
        }

        private readonly ICachedAPIRequestService _cachedAPIRequestService;
        private readonly IConfigService _configService;

        public void Check()
        {
            var currentAppVersion = PluginContext.Integration.GetApplicationVersion();
            var currentPluginVersion = AssemblyHelpers.GetPluginVersion();

            // Fast path: when nothing changed, no audit is sent and nothing is written.
            if (_configService.Config.LastAppVersion == currentAppVersion &&
                _configService.Config.LastPluginVersion == currentPluginVersion)
            {
                return;
            }

            HandleVersionChange(
                _configService.Config.LastAppVersion, currentAppVersion,
                AuditEvent.AppMajorVersionChanged, AuditEvent.AppMinorVersionChanged,
                "App"
            );

            HandleVersionChange(
                _configService.Config.LastPluginVersion, currentPluginVersion,
                AuditEvent.PluginMajorVersionChanged, AuditEvent.PluginMinorVersionChanged,
                "Plugin"
            );

            // Config reloads the file on every read, so this one instance is edited and passed to
            // Save.
            var config = _configService.Config;
            config.LastAppVersion = currentAppVersion;
            config.LastPluginVersion = currentPluginVersion;
            _configService.Save(config);
        }

        private void HandleVersionChange(
            string oldVersionString, string newVersionString,
            AuditEvent majorChangeEvent, AuditEvent minorChangeEvent,
            string versionSource)
        {
            // A side that didn't change is skipped, so a plugin-only update yields only the plugin
            // audit.
            if (oldVersionString == newVersionString) return;

            Log.Info($"{versionSource} version changed from {oldVersionString ?? "<none>"} to {newVersionString}");

            var parsedOldVersion = AssemblyHelpers.TryParseVersion(oldVersionString);
            var parsedNewVersion = AssemblyHelpers.TryParseVersion(newVersionString);

            // A missing stored version (null) or an unparseable one counts as major; e.g. versions
            // parsed as 3.2 and 3.5 give the minor event, 3.5 and 4.0 the major one.
            if (parsedOldVersion == null || parsedNewVersion == null || parsedOldVersion.Major != parsedNewVersion.Major)
            {
                _cachedAPIRequestService.RegisterAudit(majorChangeEvent, null, newVersionString);
            }
            else
            {
                _cachedAPIRequestService.RegisterAudit(minorChangeEvent, null, newVersionString);
            }
        }
    }
}
