/*
 * Helpers for detached tasks: FireAndForget catches a task's exception and passes it to a handler,
 * falling back to the shared, settable DefaultErrorHandler.
 */
using System;
using System.Threading.Tasks;

namespace ObviVik.Commons.Extensions
{
    public static class TaskExtensions
    {
        public static Action<Exception> DefaultErrorHandler;

        public static async void FireAndForget(this Task task,
            Action<Exception> errorHandler = null)
        {
            if (task == null)
                return;

            try
            {
                // Because of ConfigureAwait(false), the handler may run on a thread-pool thread;
                // if both handlers are null, the exception is swallowed.
                await task.ConfigureAwait(continueOnCapturedContext: false);
            }
            catch (Exception ex)
            {
                (errorHandler ?? DefaultErrorHandler)?.Invoke(ex);
            }
        }

        public static Task<T> AsTask<T>(this T result) => Task.FromResult(result);
    }
}
