/*
 * Swaps a document about to be printed for an empty noprint element when its markup has a section
 * named noprint, unless the root element is pulse. The original document is logged before it is
 * replaced; otherwise it passes through unchanged.
 */
using System;
using System.Linq;
using System.Xml.Linq;
using Brarovo.Front.Api.Data.Print;
using Brarovo.Front.Api.EfstaFr.Extension;

namespace Brarovo.Front.Api.EfstaFr.Helpers
{
    internal static class BeforeFormatDocumentHandler
    {
        private const string TagOpenDrawer = "pulse";
        private const string TagNoPrintDocument = "noprint";

        /// <summary>
        /// Заменяет документ для печати на Noprint
        /// </summary>
        internal static Document Register((Guid, Document) tuple)
        {
            PluginLog.StartMethod(PluginContext.Log);

            if (HasNoPrintSection(tuple) && !IsCommandOpenDrawer(tuple))
            {
                PluginLog.DebugWarn(PluginContext.Log, "This document was not printed", tuple.Item2);
                // Assigning to the tuple field changes only the local copy, so the caller sees the
                // replacement only through the return value.
                tuple.Item2 = new Document
                {
                    Markup = new XElement(TagNoPrintDocument)
                };
            }

            PluginLog.FinishMethod(PluginContext.Log);
            return tuple.Item2;
        }

        private static bool IsCommandOpenDrawer((Guid, Document) tuple) => tuple.Item2.Markup.Name == TagOpenDrawer;

        /// <summary>
        /// Only direct child section elements of the root are checked; the name attribute is
        /// matched case-insensitively, and a section without one is ignored.
        /// </summary>
        private static bool HasNoPrintSection((Guid, Document) arg) => arg.Item2.Markup.Elements("section")
            .Any(x => string.Equals(x.Attribute("name")?.Value.ToLower(), TagNoPrintDocument, StringComparison.OrdinalIgnoreCase));
    }
}
