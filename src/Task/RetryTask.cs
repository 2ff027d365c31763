using System;
using System.Threading;
using System.Threading.Tasks;

namespace Lib.Task
{
    using Task = System.Threading.Tasks.Task;

    public static class RetryTask
    {
        /// <summary>
        /// Runs func; after a failure that is not a cancellation it logs, waits delayMs and runs it
        /// again, up to retryCount times, then rethrows the last failure. Cancellation ends it with
        /// TaskCanceledException.
        /// </summary>
        public static async Task RetryAsync(Func<Task> func, CancellationToken token, Action<string, Exception> log,
            int retryCount, int delayMs)
        {
            for (var i = 0; ; i++)
            {
                try
                {
                    await func();
                    return;
                }
                catch (OperationCanceledException) when (token.IsCancellationRequested)
                {
                    throw new TaskCanceledException();
                }
                catch (Exception ex) when (i < retryCount)
                {
                    log($"Retry {i + 1} of {retryCount}, after failure.", ex);
                }
                await Task.Delay(delayMs, token);
            }
        }
    }
}
