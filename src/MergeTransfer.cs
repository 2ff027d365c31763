/*
 * Runs a MergeTask built from a paths creator and exposes it as one awaitable call. Its progress
 * events are forwarded unchanged. TransferAsync links a cancellation token to the task's cancel,
 * prepares and starts the task, and then waits for its Finished or Faulted event to complete the
 * result.
 */
using System;
using System.Threading;
using System.Threading.Tasks;
using Lib.Base;
using Lib.Task;

namespace Lib.Transfer
{
    using Task = System.Threading.Tasks.Task;

    /// <summary>
    /// 合并处理，适用于获取下载地址列表
    /// </summary>
    public class MergeTransfer
    {
        public MergeTransfer(Dispatcher dispatcher, TransferPathsCreatorBase transferPathsCreator, int runCount = 5)
        {
            // runCount, 5 by default, is passed to MergeTask unchanged.
            Task = new MergeTask(dispatcher, transferPathsCreator, runCount);
            Task.Progress += MergeTaskProgress;
        }

        public MergeTask Task { get; }


        public event EventHandler<ProgressEventArgs> Progress;

        private void MergeTaskProgress(object sender, ProgressEventArgs e)
        {
            OnProgress(e);
        }

        public async Task TransferAsync(CancellationToken token)
        {
            var tcs = new TaskCompletionSource<object>();

            // On cancellation the task is asked to cancel first, and only after that is the
            // awaited result marked canceled.
            var tokenReg = token.Register(async () =>
            {
                await Task.CancelAsync(null, null);
                tcs.TrySetCanceled();
            });
            // Finished and Faulted drop the registration, so a later cancel of the token does not
            // touch an ended task.
            Task.Finished += (sender, args) =>
            {
                tokenReg.Dispose();
                tcs.TrySetResult(null);
            };
            Task.Faulted += (sender, args) =>
            {
                tokenReg.Dispose();
                tcs.TrySetException(args.Exception);
            };
            await Task.TryFastPrepareToStartAsync();
            await Task.StartAsync();
            await tcs.Task;
        }

        protected virtual void OnProgress(ProgressEventArgs e) => Progress?.Invoke(this, e);
    }
}
