using Brarovo.Front.Api.Data.Print;
using Brarovo.Front.Api.EfstaFr.Extension;
using System;
using System.Linq;
using System.Xml.Linq;

namespace Brarovo.Front.Api.EfstaFr.Service.Project.Helpers
{
    /// <summary>
    /// Runs before each document is formatted and replaces flagged documents with an empty
    /// "noprint" markup. Drawer-open commands are passed through untouched.
    /// </summary>
    internal static class BeforeFormatDocumentHandler
    {
        #region Constants
        private const string TegOpenDrawer = "pulse";
        private const string TegNoPrintDocument = "noprint";

        #endregion
        internal static Document Register((Guid arg1, Document arg2) tuple)
        {
            PluginLog.StartMethod(PluginContext.Log);
            // Despite its name, NeedToPrint returns true when the document carries a "noprint"
            // section, which is the case that suppresses printing.
            if (NeedToPrint(tuple))
            {
                if (!IsCommandOpenDrawer(tuple))
                {
                    PluginLog.DebugWarn(PluginContext.Log, "This document was not printed", tuple.arg2);
                    tuple.arg2 = new Document
                    {
                        Markup = new XElement(TegNoPrintDocument)
                    };
                }
            }
            PluginLog.FinishMethod(PluginContext.Log);
            return tuple.arg2;
        }

        private static bool IsCommandOpenDrawer((Guid arg1, Document arg2) tuple)
        {
            // Compares the root element name exactly, so "pulse" is case-sensitive here.
            return tuple.arg2.Markup.Name == TegOpenDrawer;
        }

        /// <summary>
        /// N1: Check document on "NoPrint"
        /// This method used only printing documents
        /// </summary>
        private static bool NeedToPrint((Guid arg1, Document arg2) arg)
        {
            // Only direct child "section" elements of the root are checked, and the name attribute
            // is compared ignoring case. A section without a name attribute does not match.
            return arg.arg2.Markup.Elements("section").Any(x => string.Equals(x.Attribute("name")?.Value.ToLower(), TegNoPrintDocument, StringComparison.OrdinalIgnoreCase));
        }
    }
}
