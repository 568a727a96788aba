/*
 * Holds the plugin settings (EFR host and port, image address and last-seen app and plugin
 * versions) as an XML document in config.xml under the configs directory. Every Config read loads
 * the file again; a missing, unreadable or unparsable file is replaced by defaults written back to
 * disk, and an unparsable one is first renamed aside. UpdateEfrAddress saves a changed host or
 * port and then raises EfrAddressChanged.
 */
using System;
using System.IO;
using System.Text;
using System.Xml;
using System.Xml.Serialization;
using Brarovo.Front.Api.EfstaFr.Interfaces;

namespace Brarovo.Front.Api.EfstaFr.Service.EfstServices
{
    [XmlRoot("config")]
    public sealed class Config
    {
        /// <summary>
        /// Records the current versions, so CheckVersions.Check on a newly created config finds no
        /// change and sends no version audits.
        /// </summary>
        public static Config CreateDefault()
        {
            return new Config
            {
                LastAppVersion = PluginContext.Integration.GetApplicationVersion(),
                LastPluginVersion = Service.Project.Helpers.AssemblyHelpers.GetPluginVersion()
            };
        }

        /// <summary>
        /// XmlSerializer builds the object with the parameterless constructor, so elements absent
        /// from the file keep these initial values.
        /// </summary>
        [XmlElement] public string Host { get; set; } = "localhost";

        [XmlElement] public int Port { get; set; } = SettingsHelpers.DefaultPortNumber;

        [XmlElement]
        public string ImageUrl { get; set; }
            = "https://images.example/branding/logos/main-logo.png?width=500&height=156";

        [XmlElement] public string LastAppVersion { get; set; }
        [XmlElement] public string LastPluginVersion { get; set; }
    }

    internal class ConfigService : IConfigService
    {
        /// <summary>
        /// Resolved once, when the class is first used.
        /// </summary>
        private static readonly string ConfigDir = PluginContext.Integration.GetConfigsDirectoryPath();
        private const string ConfigName = "config.xml";

        private readonly string ConfigPath = Path.Combine(ConfigDir, ConfigName);
        private readonly XmlSerializer Serializer = new XmlSerializer(typeof(Config));


        /// <summary>
        /// Starts with an empty handler, so the call in UpdateEfrAddress needs no null check.
        /// </summary>
        public event EventHandler<(string host, int port)> EfrAddressChanged = (sender, e) => { };

        /// <summary>
        /// Every read reloads or recreates the file, so callers that edit a returned instance must
        /// pass that same instance to Save.
        /// </summary>
        public Config Config => LoadOrCreate();

        private Config LoadOrCreate()
        {
            if (!File.Exists(ConfigPath))
            {
                PluginContext.Log.Info($"File “{ConfigPath}” doesn't exist. Creating default...");
                // The defaults are written to disk and returned.
                return Save(Config.CreateDefault());
            }

            string content;
            try
            {
                content = File.ReadAllText(ConfigPath);
            }
            catch (Exception e)
            {
                PluginContext.Log.Error($"Couldn't read file “{ConfigPath}”. Creating default...", e);
                return Save(Config.CreateDefault());
            }

            PluginContext.Log.Info($"File “{ConfigPath}” to load:{Environment.NewLine}{content}");

            try
            {
                return Deserialize(content);
            }
            catch (Exception e)
            {
                // The broken file is kept under a timestamped .bak name; the seven fractional
                // digits keep names distinct between quick successive failures.
                var newBrokenName =
                    $"{ConfigName}.{DateTime.Now:yyyy-MM-ddTHH-mm-ss.fffffff}.bak";
                var newBrokenPath = Path.Combine(ConfigDir, newBrokenName);

                PluginContext.Log.Error(
                    $"Couldn't to deserialize config. Renaming broken file to “{newBrokenName}” and creating default...",
                    e);
                File.Move(ConfigPath, newBrokenPath);

                return Save(Config.CreateDefault());
            }
        }

        public Config Save(Config config)
        {
            string content;
            try
            {
                content = Serialize(config);
            }
            catch (Exception e)
            {
                PluginContext.Log.Error("Couldn't to serialize config. Creating default...", e);
                // Nothing is written here; the caller's values are lost and a fresh default is
                // returned.
                return Config.CreateDefault();
            }

            PluginContext.Log.Info($"File “{ConfigPath}” to save:{Environment.NewLine}{content}");

            try
            {
                File.WriteAllText(ConfigPath, content);
            }
            catch (Exception e)
            {
                // The failure is only logged, and the caller still gets its config, so the next
                // read returns the file's older contents.
                PluginContext.Log.Error($"Couldn't write file “{ConfigPath}”.", e);
            }

            return config;
        }

        private Config Deserialize(string xml)
        {
            using (var reader = new StringReader(xml))
            {
                return (Config)Serializer.Deserialize(reader);
            }
        }

        private string Serialize(Config config)
        {
            var sb = new StringBuilder();
            // Indented for a readable file; CheckCharacters false lets characters that are invalid
            // in XML be written instead of throwing.
            var settings = new XmlWriterSettings
                { Indent = true, CheckCharacters = false, OmitXmlDeclaration = true };

            using (XmlWriter writer = XmlWriter.Create(sb, settings))
            {
                Serializer.Serialize(writer, config);
            }

            return sb.ToString();
        }

        public void UpdateEfrAddress(string newHost, int newPort, string source = "cash register settings")
        {
            // An empty host or a port of 0 is treated as "no value" and ignored.
            if (string.IsNullOrEmpty(newHost) || newPort == 0) return;
            var config = Config;
            // When nothing differs, there is no save and no event.
            if (config.Host == newHost && config.Port == newPort) return;

            PluginContext.Log.Info(
                $"Changed EFR address from “{config.Host}:{config.Port}” to “{newHost}:{newPort}” by {source}"
            );

            config.Host = newHost;
            config.Port = newPort;
            Save(config);

            // Raised only after the save, with a null sender.
            EfrAddressChanged(null, (newHost, newPort));
        }
    }
}
