/*
 * Adapts RawTransfer to the TaskBase state machine. The Starting and Pausing events start or pause
 * the raw copy through Task.Run, which keeps the blocking RawTransfer.Pause off the calling
 * thread. RawTransfer's Finished and Faulted events are passed through the dispatcher to
 * FinishAsync and FaultAsync. Each progress report is converted by ProgressEvent and raised at
 * once on Progress, then again as DispatcherProgress through the repeat-filter invoker and the
 * dispatcher.
 */
using Lib.Base;
using Lib.Log;
using Lib.Task;
using System;
using System.Threading.Tasks;
using Microsoft.Extensions.Logging;

namespace Lib.Transfer
{
    using Task = System.Threading.Tasks.Task;

    /// <summary>
    /// 文件下载支援。
    /// </summary>
    public class TransferTask : TaskBase, IProgress
    {
        private readonly LogWrapper _log = new LogWrapper(nameof(TransferTask));

        private readonly RepeatFilterActionInvoker _progressInvoker = new RepeatFilterActionInvoker(1);

        private readonly RawTransfer _rawTransfer;

        private readonly Dispatcher _dispatcher;
        private readonly ProgressEvent _progressEvent = new ProgressEvent();

        public event EventHandler<ProgressEventArgs> Progress;

        public event EventHandler<ProgressEventArgs> DispatcherProgress;

        /// <summary>
        /// 下载对象的引用路径
        /// </summary>
        /// <param name="logName">不为null则使用LogWrapper打出日志</param>
        public TransferTask(Dispatcher dispatcher, TransferPath path, string logName = null, int logId = 0)
        {
            if (logName != null)
                _log = new LogWrapper(logName, logHead: $"[TT]_{logId} ");
            _dispatcher = dispatcher;

            TransferPath = path;

            // When logName is given, both objects write to it and are told apart by their [TT] and
            // [RT] heads.
            _rawTransfer = new RawTransfer(TransferPath, logName, logId);
            _rawTransfer.Faulted += RawTransferFaulted;
            _rawTransfer.Progress += RawTransferProgress;
            _rawTransfer.Finished += RawTransferFinished;

            Starting += TransferTask_Starting;
            Pausing += TransferTask_Pausing;
            StatusChanged += TransferTask_StatusChanged;
        }

        private void TransferTask_StatusChanged(object sender, StatusChangedEventArgs e)
        {
            _progressInvoker.Invoke();//任务状态改变的时候，立即同步通知出去
        }

        private Task TransferTask_Starting(TaskBase arg1, StaringEventArgs arg2)
        {
            return Task.Run(() => { _rawTransfer.Start(); });
        }

        /// <summary>
        /// 下载的路径（只读）
        /// </summary>
        public TransferPath TransferPath { get; }

        private Task TransferTask_Pausing(TaskBase arg1, CmdEventArgs arg2)
        {
            return Task.Run(() => { _rawTransfer.Pause(); });
        }

        private void RawTransferFinished(object sender, EventArgs e)
        {
            // Finishing is marshalled through the dispatcher rather than run on the copy thread
            // that raised the event.
            _dispatcher.Invoke(async () => { await FinishAsync(); });
        }

        private void RawTransferProgress(object sender, TwoSizesEventArgs e)
        {
            // e.CurrSize and e.TotalSize are turned into a ProgressEventArgs before both progress
            // events are raised.
            var progress = _progressEvent.DownLoaderProgress(e.CurrSize, e.TotalSize);
            OnProgress(progress);
        }

        protected virtual void OnProgress(ProgressEventArgs e)
        {
            Progress?.Invoke(this, e);
            OnDispatcherProgress(e);
        }

        private void RawTransferFaulted(object sender, FaultedEventArgs e)
        {
            _dispatcher.Invoke(async () => { await FaultAsync(e.Exception); });
        }

        protected virtual void OnDispatcherProgress(ProgressEventArgs e)
        {
            // DispatcherProgress is not raised directly: the action goes to
            // _progressInvoker.ReceiveAction, and the event fires on the dispatcher only when the
            // invoker runs that action.
            _progressInvoker.ReceiveAction(() =>
            {
                _dispatcher.Invoke(() => { DispatcherProgress?.Invoke(this, e); });
            });
        }

        #region Log
        /// <inheritdoc />
        /// <summary>
        /// 写入日志。
        /// </summary>
        protected override void Log(string msg, Exception ex = null)
        {
            // Routes the base class's log messages into this task's LogWrapper.
            _log.Info(msg, ex);
        }
        #endregion
    }
}
