/*
 * Sends a document to a printer queue and records a printer-unavailable audit event, with the
 * cashier, when the host reports failure.
 */
using Brarovo.Front.Api.Data.Print;
using Brarovo.Front.Api.Data.Security;
using Brarovo.Front.Api.EfstaFr.Extension;
using Brarovo.Front.Api.EfstaFr.Interfaces;
using Brarovo.Front.Api.EfstaFr.Service.Project.EfstaFrProtocol;

namespace Brarovo.Front.Api.EfstaFr.Service.Project
{
    internal class PrintDocument : IPrintDocument
    {
        private ICachedAPIRequestService _cachedAPIRequestService;
        private readonly ILog _log;

        public PrintDocument(ICachedAPIRequestService cachedAPIRequestService, IPluginContextWrapper pluginContext)
        {
            _cachedAPIRequestService = cachedAPIRequestService;
            _log = pluginContext.Log;
        }

        public void Print(IPrinterQueueRef printer, Document document, IUser cashier)
        {
            _log.StartMethod();
            // Called with sync set to false; only the returned flag is checked, and an exception
            // here skips both the audit and the finish log entry.
            bool result = PluginContext.Operations.Print(printer, document, sync: false);
            Helpers.Log.Info($"result = {result}");
            if (!result)
            {
                _cachedAPIRequestService.RegisterAudit(AuditEvent.PrinterUnavailable, cashier);
            }
            _log.FinishMethod();
        }
    }
}
