/*
 * Reads the calling assembly's file version and parses version strings, returning null with a log
 * entry for null or malformed input.
 */
using System;
using System.Reflection;
using Brarovo.Front.Api.EfstaFr;
using Brarovo.Front.Api.EfstaFr.Helpers;

namespace Brarovo.Front.Api.EfstaFr.Helpers
{
  internal static class AssemblyHelpers
  {
    /// <summary>
    /// Null when the calling assembly carries no file-version attribute.
    /// </summary>
    public static string GetPluginVersion() =>
      Assembly.GetCallingAssembly().GetCustomAttribute<AssemblyFileVersionAttribute>()?.Version;

    public static Version TryParseVersion(string source)
    {
      if (source != null && Version.TryParse(source, out var version)) return version;

      Log.Info("Unable to parse version " + source);
      return null;
    }
  }
}
