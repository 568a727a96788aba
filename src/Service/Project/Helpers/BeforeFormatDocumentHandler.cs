/*
 * Intercepts documents before they are formatted for a printer. A document whose top-level markup
 * holds a section named noprint is swapped for an empty noprint element, unless its root is the
 * drawer-opening pulse command, which passes through unchanged. Every other document is returned
 * as it came.
 */
using Brarovo.Front.Api.Data.Print;
using Brarovo.Front.Api.EfstaFr.Extension;
using System;
using System.Linq;
using System.Xml.Linq;

namespace Brarovo.Front.Api.EfstaFr.Service.Project.Helpers
{
    internal static class BeforeFormatDocumentHandler
    {
        #region Constants
        private const string TagOpenDrawer = "pulse";
        private const string TagNoPrintDocument = "noprint";

        #endregion
        internal static Document Register((Guid printerId, Document document) tuple)
        {
            PluginLog.StartMethod(PluginContext.Log);
            if (HasNoPrintSection(tuple))
            {
                if (!IsCommandOpenDrawer(tuple))
                {
                    PluginLog.DebugWarn(PluginContext.Log, "This document was not printed", tuple.document);
                    // The tuple parameter is a copy, so replacing its document changes only what
                    // this method returns; the caller receives the empty noprint element instead
                    // of the original.
                    tuple.document = new Document
                    {
                        Markup = new XElement(TagNoPrintDocument)
                    };
                }
            }
            PluginLog.FinishMethod(PluginContext.Log);
            return tuple.document;
        }

        private static bool IsCommandOpenDrawer((Guid printerId, Document document) tuple)
        {
            return tuple.document.Markup.Name == TagOpenDrawer;
        }

        /// <summary>
        /// Checks whether the document has a direct "section" child named "noprint".
        /// </summary>
        private static bool HasNoPrintSection((Guid printerId, Document document) tuple)
        {
            // Sections without a name attribute give null and do not match; case is ignored, so
            // NoPrint also counts.
            return tuple.document.Markup.Elements("section").Any(x => string.Equals(x.Attribute("name")?.Value.ToLower(), TagNoPrintDocument, StringComparison.OrdinalIgnoreCase));
        }
    }
}
