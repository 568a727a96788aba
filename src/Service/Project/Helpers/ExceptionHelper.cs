using System;
using System.Runtime.ExceptionServices;
using System.Threading.Tasks;

namespace Brarovo.Front.Api.EfstaFr.Service.Project.Helpers
{
    public static class ExceptionHelper
    {
        /// <summary>
        /// Null happens when the task carried no exception; nothing is posted then.
        /// </summary>
        private static void RethrowExceptionToMainThread(AggregateException? aggregateException) {
            if (aggregateException is null) {
                return;
            }
            // Make sure we don't lose the stack trace of the inner exception.
            ExceptionDispatchInfo excInfo = ExceptionDispatchInfo.Capture(aggregateException.GetBaseException());

            // Re-throw original exc on main thread to get to the standard
            // global unhandled exc handler.
            EfstaFrPlugin.MainSynchronizationContext.Post(
                (object? ex) => ((ExceptionDispatchInfo)ex!).Throw(),
                excInfo);
        }

        /// <summary>
        /// Fire and forget: only a faulted task triggers the continuation; cancelled or successful
        /// tasks are ignored.
        /// </summary>
        public static void RethrowExceptionToMainThread(this Task task) {
            task.ContinueWith(
                (Task failedTask) => RethrowExceptionToMainThread(failedTask.Exception),
                TaskContinuationOptions.OnlyOnFaulted);
        }
    }
}
