/*
 * Reads a file version string and parses version text, returning null on missing or malformed
 * input rather than throwing.
 */
using System;
using System.Reflection;
using JetBrains.Annotations;

namespace Brarovo.Front.Api.EfstaFr.Service.Project.Helpers
{
    internal static class AssemblyHelpers
    {
        #region Public methods
        [CanBeNull]
        public static string GetPluginVersion()
        {
            // Reads the assembly of the code that called this method; null when it carries no file
            // version attribute.
            return Assembly.GetCallingAssembly().GetCustomAttribute<AssemblyFileVersionAttribute>()?.Version;
        }

        [CanBeNull, ContractAnnotation("source:null => null")]
        public static Version TryParseVersion([CanBeNull]string source)
        {
            Version result;
            if (source != null && Version.TryParse(source, out result))
                return result;

            Log.Info("Unable to parse version " + source);
            return null;
        }

        #endregion
    }
}
