/*
 * Queues EFR operations in storage while the connection is down and replays them in order once it
 * comes back. CacheIfNotEmpty puts an operation behind any already queued ones.
 * CacheAndDelayIfEmpty queues an operation, putting a ConnectionLost audit first and starting a
 * retry when the queue was empty. A retry waits checkPeriod, probes EFR, sends ConnectionRestored,
 * then ResendCache replays the queue between SyncStarted and SyncEnded audits; a failure schedules
 * another retry. syncObj guards every queue check and append, and Dispose cancels cts to stop
 * pending retries.
 */
using System;
using System.ComponentModel;
using System.Threading;
using System.Threading.Tasks;
using Brarovo.Front.Api.EfstaFr.Enums;
using Brarovo.Front.Api.EfstaFr.Extension;
using Brarovo.Front.Api.EfstaFr.Interfaces;
using Brarovo.Front.Api.EfstaFr.LocalStorage;
using Brarovo.Front.Api.EfstaFr.Service.Project.EfstaFrProtocol;
using Brarovo.Front.Api.EfstaFr.Service.Project.Helpers;

namespace Brarovo.Front.Api.EfstaFr.Service.EfstServices
{
    internal sealed class CacheService : IDisposable, ICacheService
    {
        /// <summary>
        /// Wait between a failed attempt and the next retry.
        /// </summary>
        private readonly TimeSpan checkPeriod = TimeSpan.FromSeconds(10);
        /// <summary>
        /// Cancelled only by Dispose; it is observed by the delay in ScheduleResend, by the
        /// constructor's Task.Run and by the check at the start of CheckConnectionAndResendCache.
        /// </summary>
        private readonly CancellationTokenSource cts = new CancellationTokenSource();
        private readonly IEfstaAPIService _efstaAPIService;
        private readonly IStorage _storage;
        private readonly ITransactionFactory _transactionFactory;
        /// <summary>
        /// Makes "is the queue empty?" plus the append that follows atomic, both with each other
        /// and with a whole ResendCache drain.
        /// </summary>
        private readonly object syncObj = new object();

        public CacheService(IStorage storage, ITransactionFactory transactionFactory,
            IEfstaAPIService efstaAPIService)
        {
            _transactionFactory = transactionFactory;
            _efstaAPIService = efstaAPIService;
            _storage = storage;

            lock (syncObj)
            {
                // If operations are already cached when the service is built, a retry starts at
                // once on a worker thread, with no delay.
                if (_storage.ContainsCachedOperations())
                {
                    Log.Warn("CacheService. Cached operations list is not empty. Calling CheckConnectionAndResendCache...");

                    var task = Task.Run(() => {
                        CheckConnectionAndResendCache();
                    }, cts.Token);

                    // Handle exceptions in the Task
                    ExceptionHelper.RethrowExceptionToMainThread(task);
                }
            }
        }

        /// <summary>
        /// Кэширует операцию, если непустой список кэшированных операций.
        /// </summary>
        /// <returns>true, если операция закэширована, false, если операция отправлена.</returns>
        public bool CacheIfNotEmpty<T>(T operation) where T : class
        {
            lock (syncObj)
            {
                // The check and the append run under one lock, so a concurrent drain cannot empty
                // the queue between them.
                if (_storage.ContainsCachedOperations())
                {
                    Log.Info($"{nameof(CacheService)}.CacheIfNotEmpty. Cache {operation.GetType().Name} operation.");
                    _storage.CacheOperation(operation);
                    return true;
                }
            }

            // Nothing was stored; the caller still owns the operation.
            return false;
        }

        /// <summary>
        /// Кэширует операцию и предусматривает повторную отправку если список кэшированных операций пустой.
        /// </summary>
        public void CacheAndDelayIfEmpty<T>(T operation) where T : class
        {
            lock (syncObj)
            {
                // Emptiness is captured before appending, because after the append the queue is
                // never empty.
                var cacheListWasEmpty = !_storage.ContainsCachedOperations();

                if (cacheListWasEmpty)
                {
                    // ConnectionLost goes in ahead of the operation, so replay sends
                    // ConnectionLost first and then the operation.
                    CacheConnectionLost(nameof(CacheAndDelayIfEmpty));
                }

                Log.Info($"{nameof(CacheService)}.{nameof(CacheAndDelayIfEmpty)}. Cache {operation.GetType().Name} operation.");
                _storage.CacheOperation(operation);

                // Only the call that finds the queue empty starts a retry, so repeated failures
                // while queued don't stack extra retry chains.
                if (cacheListWasEmpty)
                {
                    ScheduleResend(nameof(CacheAndDelayIfEmpty));
                }
            }
        }

        /// <summary>
        /// Попытка связи с EFR и, если удалась, запуск re-cache.
        /// Выполняется (гарантировано) в отдельном потоке. Блокирующий метод.
        /// </summary>
        private void CheckConnectionAndResendCache()
        {
            // After Dispose, retries that were already scheduled stop here.
            if (cts.IsCancellationRequested)
            {
                return;
            }

            Log.Info($"{nameof(CacheService)}.{nameof(CheckConnectionAndResendCache)}. Try to connect to EFR.");

            try
            {
                // Used as a reachability probe; any exception lands in the outer catch and only
                // reschedules.
                _efstaAPIService.GetEfrState(false);

                Audit audit =
                    _transactionFactory.CreateAudit(AuditEvent.ConnectionRestored);
                // ConnectionRestored is sent directly, not queued; if it fails, a retry is
                // scheduled and the queue is left untouched.
                try
                {
                    RootAuditCompletion rootAuditCompletion = _efstaAPIService.ResendAudit(audit);
                    _efstaAPIService.CheckError(rootAuditCompletion.AuditC.Result);
                }
                catch (Exception ex)
                {
                    Log.Error($"{nameof(CacheService)}.{nameof(CheckConnectionAndResendCache)}. Send Audit (ConnectionRestored) failed. {ex.GetType().FullName}: {ex.Message}");
                    ScheduleResend(nameof(CheckConnectionAndResendCache));
                    return; // Failed!!!
                }
            }
            catch (Exception ex)
            {
                Log.Error($"{nameof(CacheService)}.{nameof(CheckConnectionAndResendCache)}. Couldn't connect to EFR. {ex.GetType().FullName}: {ex.Message}");
                ScheduleResend(nameof(CheckConnectionAndResendCache));
                return; // Failed!!!
            }

            // Called outside both try blocks, so ResendCache handles its own failures.
            ResendCache();
        }

        /// <summary>
        /// Кэширование и переотправка операций.
        /// Вызывается (гарантировано) в отдельном потоке. Блокирующий метод.
        /// </summary>
        private void ResendCache()
        {
            // Held for the whole drain, so callers caching from other threads block until replay
            // ends or fails, and their operations land behind the replayed ones.
            lock (syncObj)
            {
                Audit audit =
                    _transactionFactory.CreateAudit(AuditEvent.SyncStarted);
                try
                {
                    RootAuditCompletion rootAuditCompletion = _efstaAPIService.ResendAudit(audit);
                    _efstaAPIService.CheckError(rootAuditCompletion.AuditC.Result);
                }
                catch (Exception ex)
                {
                    Log.Error($"{nameof(CacheService)}.{nameof(ResendCache)}. Send Audit (SyncStarted) failed. {ex.GetType().FullName}: {ex.Message}");
                    // The appended ConnectionLost goes to the tail, and the unsent items stay
                    // ahead of it; e.g. [ConnectionLost, A, B] becomes [ConnectionLost, A, B,
                    // ConnectionLost].
                    CacheConnectionLost(nameof(ResendCache));
                    ScheduleResend(nameof(ResendCache));
                    return; // Failed!!!
                }

                // A null head here throws out of the worker task instead of sending sync audits
                // around an empty queue.
                var item = _storage.TryGetFirstCachedOperation() ?? throw new InvalidOperationException("The very first cached operation to resend must be not null.");

                // Each item is removed only after EFR accepts it, so a failure leaves that item at
                // the head for the next attempt.
                do
                {
                    switch (item.OperationType)
                    {
                        case CachedOperationType.Audit:
                            Log.Info($"{nameof(CacheService)}.{nameof(ResendCache)}. Trying to resend {CachedOperationType.Audit} ({item.Index}).");
                            item.OperationData.TryParseJson(out Audit cachedAudit, out _);
                            // The cached audit's timestamp is refreshed before every resend
                            // attempt.
                            cachedAudit.UpdateDateTime();
                            try
                            {
                                RootAuditCompletion rootAuditCompletion = _efstaAPIService.ResendAudit(cachedAudit);
                                _efstaAPIService.CheckError(rootAuditCompletion.AuditC.Result);
                            }
                            catch (Exception ex)
                            {
                                Log.Error($"{nameof(CacheService)}.{nameof(ResendCache)}. Resend {CachedOperationType.Audit} ({item.Index}) failed. {ex.GetType().FullName}: {ex.Message}");
                                CacheConnectionLost(nameof(ResendCache));
                                ScheduleResend(nameof(ResendCache));
                                return; // Failed!!!
                            }

                            _storage.RemoveCachedOperation(item.Index);
                            Log.Info($"{nameof(CacheService)}.{nameof(ResendCache)}. Resend {CachedOperationType.Audit} ({item.Index}) completed.");
                            break;

                        case CachedOperationType.Configuration:
                            Log.Info($"{nameof(CacheService)}.{nameof(ResendCache)}. Trying to resend {CachedOperationType.Configuration} ({item.Index}).");
                            item.OperationData.TryParseJson(out Configuration cachedConfiguration, out _);
                            try
                            {
                                ConfigurationCompletion configurationCompletion = _efstaAPIService.Reconfigure(cachedConfiguration);
                                _efstaAPIService.CheckError(configurationCompletion.Result);
                            }
                            catch (Exception ex)
                            {
                                Log.Error($"{nameof(CacheService)}.{nameof(ResendCache)}. Resend {CachedOperationType.Configuration} ({item.Index}) failed. {ex.GetType().FullName}: {ex.Message}");
                                CacheConnectionLost(nameof(ResendCache));
                                ScheduleResend(nameof(ResendCache));
                                return; // Failed!!!
                            }

                            _storage.RemoveCachedOperation(item.Index);
                            Log.Info($"{nameof(CacheService)}.{nameof(ResendCache)}. Resend {CachedOperationType.Configuration} ({item.Index}) completed.");
                            break;

                        default:
                            // An unknown type throws out of the drain with no retry scheduled, and
                            // the item stays at the head.
                            throw new InvalidEnumArgumentException(nameof(CachedOperationEntityItem.OperationType), (int)item.OperationType, typeof(CachedOperationType));
                    }

                    // This loop re-reads the head each time, so it runs until the queue is empty;
                    // nothing else can cache meanwhile, as syncObj is held.
                    item = _storage.TryGetFirstCachedOperation();
                } while (item != null);

                // Reached only once the queue is empty.
                Audit syncEndedAudit =
                    _transactionFactory.CreateAudit(AuditEvent.SyncEnded);
                try
                {
                    RootAuditCompletion rootAuditCompletion = _efstaAPIService.ResendAudit(syncEndedAudit);
                    _efstaAPIService.CheckError(rootAuditCompletion.AuditC.Result);
                    // The only path that ends the retry chain.
                    return; // Successful!!!
                }
                catch (Exception ex)
                {
                    Log.Error($"{nameof(CacheService)}.{nameof(ResendCache)}. Send Audit (SyncEnded) failed. {ex.GetType().FullName}: {ex.Message}");
                    CacheConnectionLost(nameof(ResendCache));
                    Log.Info($"{nameof(CacheService)}.{nameof(ResendCache)}. Cache Audit (SyncEnded).");
                    // Queuing SyncEnded keeps it from being lost. Example: a failure leaves
                    // [ConnectionLost, SyncEnded]; the next retry sends ConnectionRestored and
                    // SyncStarted, replays both items, then sends a fresh SyncEnded.
                    _storage.CacheOperation(syncEndedAudit);
                    ScheduleResend(nameof(ResendCache));
                }
            }
        }

        /// <summary>
        /// Потеря связи с EFR. Кэширование Audit (ConnectionLost).
        /// Контекст вызывающего метода должен быть уже синхронизирован.
        /// </summary>
        private void CacheConnectionLost([System.Runtime.CompilerServices.CallerMemberName] string methodName = null)
        {
            // Appends to the tail of the queue; methodName only labels the log line.
            Log.Info($"{nameof(CacheService)}.{methodName}. Cache Audit (ConnectionLost).");
            var audit = _transactionFactory.CreateAudit(AuditEvent.ConnectionLost);
            _storage.CacheOperation(audit);
        }

        /// <summary>
        /// После задержки запускает CheckConnectionAndResendCache.
        /// </summary>
        private void ScheduleResend([System.Runtime.CompilerServices.CallerMemberName] string methodName = null)
        {
            Log.Info($"{nameof(CacheService)}.{methodName}. Schedule {nameof(CheckConnectionAndResendCache)}...");

            // If cts is cancelled during the delay, the delay task is cancelled and
            // OnlyOnRanToCompletion skips the check. Each retry is a new task, not a deeper call
            // stack.
            var task = Task.Delay(checkPeriod, cts.Token)
                           .ContinueWith(_ => CheckConnectionAndResendCache(), TaskContinuationOptions.OnlyOnRanToCompletion);

            ExceptionHelper.RethrowExceptionToMainThread(task);
        }

        public void Dispose()
        {
            // A drain already in progress is not interrupted, because ResendCache never reads the
            // token.
            cts.Cancel();
        }
    }
}
