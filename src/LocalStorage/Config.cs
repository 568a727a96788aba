/*
 * XML-serialized settings under a config root, holding the connection host and port, the last seen
 * application and plugin versions, and an image URL.
 */
using System.Xml.Serialization;
using Brarovo.Front.Api.EfstaFr;
using Brarovo.Front.Api.EfstaFr.Helpers;

namespace Brarovo.Front.Api.EfstaFr.LocalStorage
{
  [XmlRoot("config")]
  public sealed class Config
  {
    /// <summary>
    /// Host, port and image URL keep their initializers; only the two version fields are filled,
    /// from the running application and from the assembly calling GetPluginVersion.
    /// </summary>
    public static Config CreateDefault() =>
      new Config
      {
        LastAppVersion = PluginContext.Integration.GetApplicationVersion(),
        LastPluginVersion = AssemblyHelpers.GetPluginVersion()
      };

    [XmlElement]
    public string Host { get; set; } = "localhost";

    [XmlElement]
    public int Port { get; set; } = SettingsHelpers.DefaultPortNumber;

    [XmlElement]
    public string LastAppVersion { get; set; }

    [XmlElement]
    public string LastPluginVersion { get; set; }

    [XmlElement]
    public string ImageUrl { get; set; } = "https://www.brandlogo.example/images/main-logo.png?width=500&height=156";
  }
}
