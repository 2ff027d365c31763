/*
 * Turns a RawTransfer into a single awaitable call. Progress is forwarded, and TransferAsync
 * starts the copy and completes its task from RawTransfer's Finished or Faulted event.
 */
using System;
using System.Threading;
using System.Threading.Tasks;
using Lib.Task;

namespace Lib.Transfer
{
    using Task = System.Threading.Tasks.Task;

    /// <summary>
    /// 收发。
    /// </summary>
    public class SimpleTransfer
    {
        private readonly RawTransfer _rawTransfer;

        /// <summary>
        /// 构造函数。
        /// </summary>
        public SimpleTransfer(TransferPath transferPath, string logName = null, int logId = 0)
        {
            _rawTransfer = new RawTransfer(transferPath, logName, logId);
            _rawTransfer.Progress += RawTransferProgress;
        }

        /// <summary>
        /// 进度。
        /// </summary>
        public event EventHandler<TwoSizesEventArgs> Progress;

        /// <summary>
        /// 收发路径属性。
        /// </summary>
        public TransferPath TransferPath => _rawTransfer.TransferPath;

        private void RawTransferProgress(object sender, TwoSizesEventArgs e) => OnProgress(e);

        /// <summary>
        /// 异步下载方法。
        /// </summary>
        public Task TransferAsync(CancellationToken token = default)
        {
            var tcs = new TaskCompletionSource<object>();
            // Cancelling pauses the copy, which blocks until the copy task stops, then disposes it
            // before marking the result canceled. With the default token this callback can never
            // run.
            var tokenReg = token.Register(() =>
            {
                _rawTransfer.Pause();
                _rawTransfer?.Dispose();
                tcs.TrySetCanceled();
            });
            _rawTransfer.Finished += (sender, args) =>
            {
                // Dropping the registration after completion keeps a later cancel from pausing a
                // transfer that has already ended.
                tokenReg.Dispose();
                tcs.TrySetResult(null);
            };
            _rawTransfer.Faulted += (sender, args) => { tokenReg.Dispose(); tcs.TrySetException(args.Exception); };
            _rawTransfer.Start();
            // The returned task is not the copy task itself; it ends only through one of the three
            // callbacks above.
            return tcs.Task;
        }

        protected virtual void OnProgress(TwoSizesEventArgs e) => Progress?.Invoke(this, e);
    }
}
