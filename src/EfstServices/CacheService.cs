/*
 * Keeps operations bound for the EFR in local storage while it cannot be reached, and replays them
 * in order once it answers again. Callers route each operation through CacheIfNotEmpty or
 * CacheAndDelayIfEmpty. The first operation cached into an empty store is preceded by a
 * ConnectionLost audit and starts a retry cycle. In that cycle CheckConnectionAndResendCache
 * probes the EFR and sends ConnectionRestored, then ResendCache sends the stored operations
 * between SyncStarted and SyncEnded audits, removing each one once it succeeds. Any failure
 * schedules another attempt ten seconds later; syncObj serialises storage access, and Dispose
 * stops pending retries through the shared token.
 */
using Brarovo.Front.Api.EfstaFr.EfstaFrProtocol;
using Brarovo.Front.Api.EfstaFr.Helpers;
using Brarovo.Front.Api.EfstaFr.LocalStorage;
using System;
using System.ComponentModel;
using System.Runtime.CompilerServices;
using System.Threading;
using System.Threading.Tasks;

namespace Brarovo.Front.Api.EfstaFr.EfstServices
{
    internal sealed class CacheService: IDisposable
    {
        #region Configuration

        private void LogMethodInfo([CallerMemberName] string methodName = null)
                    => Log.Info(nameof(CacheService) + "." + methodName);
                    
        #endregion

        /// <summary>
        /// Pause between a failed attempt and the next CheckConnectionAndResendCache run.
        /// </summary>
        private readonly TimeSpan checkPeriod = TimeSpan.FromSeconds(10);
        /// <summary>
        /// Shared by the start-up task and every scheduled delay, so after Dispose cancels it,
        /// later attempts are skipped.
        /// </summary>
        private readonly CancellationTokenSource cts = new CancellationTokenSource();
        /// <summary>
        /// Guards the cached-operation store, so a caller's emptiness check and cache write cannot
        /// interleave with each other or with a replay in ResendCache.
        /// </summary>
        private readonly object syncObj = new object();

        public CacheService()
        {
            lock (syncObj)
            {
                // Operations already in storage when the service is created are replayed in the
                // background straight away, rather than waiting for a new failure; an empty store
                // starts nothing.
                if (!EfstaFrPlugin.DataStorage.ContainsCachedOperations())
                    return;

                Log.Warn($"{nameof(CacheService)}. Cached operations list is not empty. Calling {nameof(CheckConnectionAndResendCache)}...");
                ExceptionHelper.RethrowExceptionToMainThread(Task.Run(() => { CheckConnectionAndResendCache(); }, cts.Token));
            }
        }

        /// <summary>
        /// When something is already cached, the operation is queued behind the pending ones so it
        /// cannot overtake them, and the method returns true; with an empty store it caches nothing
        /// and returns false.
        /// </summary>
        public bool CacheIfNotEmpty<T>(T operation)
            where T : class
        {
            lock (syncObj)
            {
                if (!EfstaFrPlugin.DataStorage.ContainsCachedOperations()) return false;
                Log.Info($"{nameof(CacheService)}.{nameof(CacheIfNotEmpty)}. Cache {operation.GetType().Name} operation.");
                EfstaFrPlugin.DataStorage.CacheOperation(operation);
                return true;
            }
        }

        public void CacheAndDelayIfEmpty<T>(T operation)
            where T : class
        {
            lock (syncObj)
            {
                // Read before caching, because after CacheOperation the store is never empty; only
                // the change from empty to non-empty records ConnectionLost and schedules a retry,
                // so later calls in the same outage start no extra cycle.
                var needsResendCache = !EfstaFrPlugin.DataStorage.ContainsCachedOperations();
                // ConnectionLost is cached before the operation, so the replay sends it first.
                if (needsResendCache)
                    CacheConnectionLost(nameof(CacheAndDelayIfEmpty));

                Log.Info($"{nameof(CacheService)}.{nameof(CacheAndDelayIfEmpty)}. Cache {operation.GetType().Name} operation.");
                EfstaFrPlugin.DataStorage.CacheOperation(operation);

                if (needsResendCache)
                    ScheduleResend(nameof(CacheAndDelayIfEmpty));
            }
        }

        /// <summary>
        /// Runs without the lock, so the network probe does not block callers caching operations
        /// meanwhile; only ResendCache takes the lock.
        /// </summary>
        private void CheckConnectionAndResendCache()
        {
            if (cts.IsCancellationRequested)
                return;

            Log.Info($"{nameof(CacheService)}.{nameof(CheckConnectionAndResendCache)}. Try to connect to EFR.");
            try
            {
                // The result is ignored: a call that returns is taken as proof the EFR is
                // reachable, and one that throws lands in the outer catch.
                EfstaFrService.GetEfrState(throwOnErrors: false); // Perform any action to check efr's connection timeout
                var sendConnectionRestoredAudit = Factory.CreateAudit(AuditEvent.ConnectionRestored);
                try
                {
                    // .Result blocks this background thread until the reply arrives; an exception
                    // from the task or from CheckError reaches the catch below.
                    EfstaFrService.CheckError(EfstaFrService.ResendAudit(sendConnectionRestoredAudit).AuditC.Result);
                }
                catch (Exception ex)
                {
                    Log.Error($"{nameof(CacheService)}.{nameof(CheckConnectionAndResendCache)}. Send Audit (ConnectionRestored) failed. {ex.GetType().FullName}: {ex.Message}");
                    // A failed ConnectionRestored audit is not cached, only attempted again on the
                    // next cycle.
                    ScheduleResend(nameof(CheckConnectionAndResendCache));
                    return;
                }
            }
            catch (Exception ex)
            {
                Log.Error($"{nameof(CacheService)}.{nameof(CheckConnectionAndResendCache)}. Couldn't connect to EFR. {ex.GetType().FullName}: {ex.Message}");
                ScheduleResend(nameof(CheckConnectionAndResendCache));
                return;
            }

            ResendCache();
        }

        /// <summary>
        /// Holds the lock for the whole replay, so concurrent cache calls wait until it ends and
        /// then see the store as the replay left it.
        /// </summary>
        private void ResendCache()
        {
            LogMethodInfo();
            lock (syncObj)
            {
                var sendSyncStartedAudit = Factory.CreateAudit(AuditEvent.SyncStarted);
                try
                {
                    EfstaFrService.CheckError(EfstaFrService.ResendAudit(sendSyncStartedAudit).AuditC.Result);
                }
                catch (Exception ex)
                {
                    Log.Error($"{nameof(CacheService)}.{nameof(ResendCache)}. Send Audit (SyncStarted) failed. {ex.GetType().FullName}: {ex.Message}");
                    // Failure here leaves every cached operation in place, adds a ConnectionLost
                    // audit and retries later.
                    CacheConnectionLost(nameof(ResendCache));
                    ScheduleResend(nameof(ResendCache));
                    return;
                }

                var operation = EfstaFrPlugin.DataStorage.TryGetFirstCachedOperation();
                // The replay expects at least one stored operation; an empty store at this point
                // throws.
                if (operation == null)
                    throw new InvalidOperationException("The very first cached operation to resend must be not null.");
                // Always re-reads the first stored entry and removes it only after its send
                // succeeds; on failure it stays first and is retried first on the next cycle,
                // keeping the original order.
                while (operation != null)
                {
                    switch (operation.OperationType)
                    {
                        case CachedOperationType.Audit:
                            Log.Info($"{nameof(CacheService)}.{nameof(ResendCache)}. Trying to resend {nameof(CachedOperationType.Audit)} ({operation.Index}).");
                            var audit = JsonHelper.DeserializeFromJson<Audit>(operation.OperationData);
                            try
                            {
                                EfstaFrService.CheckError(EfstaFrService.ResendAudit(audit).AuditC.Result);
                            }
                            catch (Exception ex)
                            {
                                Log.Error($"{nameof(CacheService)}.{nameof(ResendCache)}. Resend {nameof(CachedOperationType.Audit)} ({operation.Index}) failed. {ex.GetType().FullName}: {ex.Message}");
                                // The failed entry stays stored; a ConnectionLost audit is cached
                                // as well, and the next cycle restarts the whole replay with
                                // SyncStarted.
                                CacheConnectionLost(nameof(ResendCache));
                                ScheduleResend(nameof(ResendCache));
                                return;
                            }
                            EfstaFrPlugin.DataStorage.RemoveCachedOperation(operation.Index);
                            Log.Info($"{nameof(CacheService)}.{nameof(ResendCache)}. Resend {nameof(CachedOperationType.Audit)} ({operation.Index}) completed.");
                            break;
                        case CachedOperationType.Configuration:
                            Log.Info($"{nameof(CacheService)}.{nameof(ResendCache)}. Trying to resend {nameof(CachedOperationType.Configuration)} ({operation.Index}).");
                            var configuration = JsonHelper.DeserializeFromJson<Configuration>(operation.OperationData);
                            try
                            {
                                EfstaFrService.CheckError(EfstaFrService.Reconfigure(configuration).Result);
                            }
                            catch (Exception ex)
                            {
                                Log.Error($"{nameof(CacheService)}.{nameof(ResendCache)}. Resend {nameof(CachedOperationType.Configuration)} ({operation.Index}) failed. {ex.GetType().FullName}: {ex.Message}");
                                CacheConnectionLost(nameof(ResendCache));
                                ScheduleResend(nameof(ResendCache));
                                return;
                            }
                            EfstaFrPlugin.DataStorage.RemoveCachedOperation(operation.Index);
                            Log.Info($"{nameof(CacheService)}.{nameof(ResendCache)}. Resend {nameof(CachedOperationType.Configuration)} ({operation.Index}) completed.");
                            break;
                        default:
                            // An entry of an unknown type aborts the replay with this exception
                            // and is not removed.
                            throw new InvalidEnumArgumentException(nameof(operation.OperationType), (int)operation.OperationType, typeof(CachedOperationType));
                    }
                    operation = EfstaFrPlugin.DataStorage.TryGetFirstCachedOperation();
                }

                // Reached only after the loop has emptied the store.
                var sendSyncEndedAudit = Factory.CreateAudit(AuditEvent.SyncEnded);
                try
                {
                    EfstaFrService.CheckError(EfstaFrService.ResendAudit(sendSyncEndedAudit).AuditC.Result);
                }
                catch (Exception ex)
                {
                    Log.Error($"{nameof(CacheService)}.{nameof(ResendCache)}. Send Audit (SyncEnded) failed. {ex.GetType().FullName}: {ex.Message}");
                    CacheConnectionLost(nameof(ResendCache));
                    Log.Info($"{nameof(CacheService)}.{nameof(ResendCache)}. Cache Audit (SyncEnded).");
                    // SyncEnded is cached after ConnectionLost so it is replayed rather than
                    // dropped; the next cycle then sends it inside a fresh SyncStarted and
                    // SyncEnded pair.
                    EfstaFrPlugin.DataStorage.CacheOperation(sendSyncEndedAudit);
                    ScheduleResend(nameof(ResendCache));
                }
            }
        }

        /// <summary>
        /// methodName only labels the log line; the audit is stored, not sent.
        /// </summary>
        private void CacheConnectionLost([CallerMemberName] string methodName = null)
        {
            Log.Info($"{nameof(CacheService)}.{methodName}. Cache Audit (ConnectionLost).");
            var sendConnectionLostAudit = Factory.CreateAudit(AuditEvent.ConnectionLost);
            EfstaFrPlugin.DataStorage.CacheOperation(sendConnectionLostAudit);
        }

        private void ScheduleResend([CallerMemberName] string methodName = null)
        {
            Log.Info($"{nameof(CacheService)}.{methodName}. Schedule {nameof(CheckConnectionAndResendCache)}...");
            // OnlyOnRanToCompletion skips the continuation when Dispose cancels the delay; each
            // call starts one independent delayed attempt.
            ExceptionHelper.RethrowExceptionToMainThread(
                Task.Delay(checkPeriod, cts.Token)
                    .ContinueWith(_ => { CheckConnectionAndResendCache(); }, TaskContinuationOptions.OnlyOnRanToCompletion));
        }

        public void Dispose()
        {
            // Cancels pending delays and the start-up task; a replay already inside ResendCache
            // runs to its end.
            cts.Cancel();
        }
    }
}
