/*
 * Lets the error of a faulted task be raised again on the plugin's main synchronization context.
 */
using System;
using System.Runtime.ExceptionServices;
using System.Threading.Tasks;

namespace Brarovo.Front.Api.EfstaFr.Helpers
{
    public static class ExceptionHelper
    {
        private static void RethrowExceptionToMainThread(AggregateException aggregateException)
        {
            if (aggregateException == null) return;

            // Unwraps the aggregate to its base exception and captures it, so the rethrow keeps
            // the original stack trace.
            var dispatchInfo = ExceptionDispatchInfo.Capture(aggregateException.GetBaseException());

            EfstaFrPlugin.MainSynchronizationContext.Post(ex => ((ExceptionDispatchInfo) ex).Throw(), dispatchInfo);
        }

        public static void RethrowExceptionToMainThread(this Task task)
        {
            // Runs only for faulted tasks; completed or canceled tasks post nothing.
            task.ContinueWith(failedTask => RethrowExceptionToMainThread(failedTask.Exception),
                TaskContinuationOptions.OnlyOnFaulted);
        }
    }
}
