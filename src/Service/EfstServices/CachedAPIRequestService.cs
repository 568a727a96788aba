/*
 * Builds audit and configuration records through the transaction factory, then either leaves them
 * to the cache service or sends them straight to the API. Both methods follow the same path. A
 * true result from CacheIfNotEmpty ends the call. Otherwise the record is sent and its result
 * checked, and any exception is logged before the record goes to CacheAndDelayIfEmpty.
 */
using System;
using Brarovo.Front.Api.Data.Security;
using Brarovo.Front.Api.EfstaFr.Extension;
using Brarovo.Front.Api.EfstaFr.Interfaces;
using Brarovo.Front.Api.EfstaFr.Service.Project.EfstaFrProtocol;

namespace Brarovo.Front.Api.EfstaFr.Service.EfstServices
{
    internal class CachedAPIRequestService : ICachedAPIRequestService
    {
        private readonly ICacheService _cacheService;
        private readonly ITransactionFactory _transactionFactory;
        private readonly IEfstaAPIService _apiService;

        public CachedAPIRequestService(ICacheService cacheService, ITransactionFactory transactionFactory, IEfstaAPIService apiService)
        {
            _cacheService = cacheService;
            _transactionFactory = transactionFactory;
            _apiService = apiService;
        }

        public void RegisterAudit(AuditEvent auditEvent, IUser user, params object[] descriptionParams)
        {
            var audit = _transactionFactory.CreateAudit(auditEvent, user, descriptionParams);
            if (_cacheService.CacheIfNotEmpty(audit))
                return;

            // Failures thrown by ResendAudit or by CheckError on the nested AuditC result are
            // caught here. They become a debug log entry plus a call to CacheAndDelayIfEmpty,
            // rather than leaving the method as that exception.
            try
            {
                var result = _apiService.ResendAudit(audit);
                _apiService.CheckError(result.AuditC.Result);
            }
            catch (Exception e)
            {
                PluginContext.Log.DebugError($"Couldn't send audit. {e.GetType().FullName}: {e.Message}");
                _cacheService.CacheAndDelayIfEmpty(audit);
            }
        }

        public void Configure()
        {
            var configuration = _transactionFactory.CreateConfiguration();

            if (_cacheService.CacheIfNotEmpty(configuration))
                return;

            try
            {
                var result = _apiService.Reconfigure(configuration);
                // Unlike RegisterAudit, the value checked here is the top-level Result of the
                // reconfigure response.
                _apiService.CheckError(result.Result);
            }
            catch (Exception e)
            {
                PluginContext.Log.DebugError($"Couldn't send cfg. {e.GetType().FullName}: {e.Message}");
                _cacheService.CacheAndDelayIfEmpty(configuration);
            }
        }
    }
}
