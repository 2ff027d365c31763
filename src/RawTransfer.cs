/*
 * Copies one source to one target in the background with resume support. Start creates a
 * cancellation source and launches Transfer; Pause cancels it and blocks until the copy task ends.
 * Transfer runs DoTransfer through RetryTask, then raises Finished, or Faulted with the exception;
 * a cancellation is only logged and raises neither. DoTransfer gets a reader and a writer from the
 * transfer path, lets ReaderWriter work out the resume offset, and copies buffer by buffer while
 * reporting progress.
 */
using System;
using System.Threading;
using System.Threading.Tasks;
using Lib.Log;
using Lib.Task;
using Microsoft.Extensions.Logging;

namespace Lib.Transfer
{
    using Task = System.Threading.Tasks.Task;

    /// <summary>
    /// 非同期处理。
    /// </summary>
    public sealed class RawTransfer : IDisposable
    {
        /// <summary>
        /// The default log wrapper uses LogLevel.None for both levels; passing a logName to the
        /// constructor replaces it.
        /// </summary>
        private readonly LogWrapper _log = new LogWrapper(nameof(RawTransfer), false, null, LogLevel.None, LogLevel.None);

        private Task _task;
        private CancellationTokenSource _csc;

        /// <summary>
        /// 构造函数
        /// </summary>
        /// <param name="transferPath">收发路径</param>
        /// <param name="logName">log名字</param>
        /// <param name="logId">logId</param>
        public RawTransfer(TransferPath transferPath, string logName = null, int logId = 0)
        {
            TransferPath = transferPath;
            if (logName != null)
                _log = new LogWrapper(logName, logHead: $"[RT]_{logId} ");
        }

        /// <summary>
        /// 进度通知
        /// </summary>
        public event EventHandler<TwoSizesEventArgs> Progress;

        /// <summary>
        /// 完成通知
        /// </summary>
        public event EventHandler Finished;

        /// <summary>
        /// 错误通知
        /// </summary>
        public event EventHandler<FaultedEventArgs> Faulted;

        /// <summary>
        /// 收发路径。
        /// </summary>
        public TransferPath TransferPath { get; }

        /// <summary>
        /// 暂停。
        /// </summary>
        public void Pause()
        {
            _csc?.Cancel();
            // Waiting here makes Pause return only after the copy loop has stopped and its streams
            // have been disposed.
            _task?.Wait();
        }

        /// <summary>
        /// 启动。
        /// </summary>
        public void Start()
        {
            _csc = new CancellationTokenSource();
            _task = Transfer(_csc.Token);
        }

        /// <summary>
        /// 收发任务。
        /// </summary>
        public Task Transfer(CancellationToken token)
        {
            _log.Info("Download, start.");
            // Passing the token to Task.Run also keeps the body from starting if the token is
            // already canceled.
            return Task.Run(async () =>
            {
                try
                {
                    await RetryTask.RetryAsync(() => DoTransfer(token), token, (str, ex) => _log.Info(str, ex), 2, 1000);

                    _log.Info("Finished start.");
                    OnFinished();
                    _log.Info("Finished end.");
                }
                catch (TaskCanceledException)
                {
                    // A pause ends here quietly, so stopping is not reported as a failure.
                    _log.Info("Download, TaskCanceledException");
                }
                catch (Exception ex)
                {
                    _log.Info("Download, failed.", ex);
                    OnFaulted(new FaultedEventArgs(ex));
                }
            }, token);
        }

        private async Task DoTransfer(CancellationToken token)
        {
            _log.Info("Download task start.");
            using (var rw = new ReaderWriter(TransferPath.SourcePath.GetGetReadSteam()
                , TransferPath.TargetPath.GetGetWriteSteam()))
            {
                rw.OpenSteam();
                _log.Info("OpenSteam ok.");
                // Both sizes are equal on this path: both stay 0 when the writer reported
                // completion, and both hold the file size when the reader did, so the argument
                // order does not change the report.
                if (rw.IsFinished)
                {
                    _log.Info("rw.IsInitPositionEqualsTotalSize, return.");
                    OnProgress(new TwoSizesEventArgs(rw.TotalSize, rw.InitPosition));
                    return;
                }
                var readerPosition = rw.InitPosition;
                var buffer = new byte[rw.ReadBuffSize];
                // The first read is synchronous and ignores the token; later reads use ReadAsync
                // with the token, which is how a pause interrupts the loop.
                var length = rw.ReadStream.Read(buffer, 0, rw.ReadBuffSize);
                while (length > 0)
                {
                    rw.WriteStream.Write(buffer, 0, length);
                    // readerPosition counts from the resume offset: starting at 1000 with an
                    // 8192-byte read, progress reports 9192 of the total.
                    readerPosition += length;
                    OnProgress(new TwoSizesEventArgs(readerPosition, rw.TotalSize));

                    length = await rw.ReadStream.ReadAsync(buffer, 0, rw.ReadBuffSize, token);
                }
            }
        }

        private void OnProgress(TwoSizesEventArgs e) => Progress?.Invoke(this, e);
        private void OnFaulted(FaultedEventArgs e) => Faulted?.Invoke(this, e);
        private void OnFinished() => Finished?.Invoke(this, EventArgs.Empty);

        /// <inheritdoc />
        /// <summary>
        /// 释放。
        /// </summary>
        public void Dispose()
        {
            _csc?.Dispose();
        }
    }
}
