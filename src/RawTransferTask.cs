/*
 * Base for download tasks driven by a SyncTaskBase state machine. The constructor hooks the base's
 * Starting, Pausing and Faulted events. Starting creates a fresh cancellation source and launches
 * the abstract Download with the stored paths. Pausing cancels that source and blocks until the
 * download task ends, and faults are raised again as this object's Faulted. Start and Pause only
 * forward to the state machine, and Status reads from it.
 */
using System;
using System.Threading;
using System.Threading.Tasks;
using Lib.Task;

namespace Lib.Transfer
{
    using Task = System.Threading.Tasks.Task;

    /// <summary>
    /// Progress事件通知的是，文件位置。
    /// </summary>
    public abstract class RawTransferTask : IDisposable
    {
        private readonly string _remotePath;
        private readonly string _savePath;
        private Task _task;

        /// <summary>
        /// ctor
        /// </summary>
        protected RawTransferTask(string remotePath, string savePath)
        {
            _remotePath = remotePath;
            _savePath = savePath;

            TaskBase.Pausing += TaskBase_Pausing;
            TaskBase.Starting += TaskBase_Starting;
            TaskBase.Faulted += TaskBase_Faulted;
        }

        /// <summary>
        /// 异步下载部分
        /// </summary>
        public abstract Task Download(string url, string savePath);

        #region TaskBase

        public event EventHandler<TwoSizesEventArgs> Progress;
        public event EventHandler Finished;
        public event EventHandler<FaultedEventArgs> Faulted;

        private CancellationTokenSource _cancelTokenSource;

        /// <summary>
        /// Reads and writes share one lock, because the source is replaced on each start and read
        /// again when pausing and disposing.
        /// </summary>
        protected CancellationTokenSource CancelTokenSource
        {
            get
            {
                lock (_lockObj_CancelTokenSource)
                {
                    return _cancelTokenSource;
                }
            }
            set
            {
                lock (_lockObj_CancelTokenSource)
                {
                    _cancelTokenSource = value;
                }
            }
        }
        private readonly object _lockObj_CancelTokenSource = new object();

        protected readonly SyncTaskBase TaskBase = new SyncTaskBase();

        protected readonly object LockDispose = new object();
        private bool _disposed;

        private void TaskBase_Faulted(object sender, FaultedEventArgs e)
        {
            OnFaulted(e);
        }

        private void TaskBase_Starting(object sender, StaringEventArgs e)
        {
            CancelTokenSource = new CancellationTokenSource();
            _task = Download(_remotePath, _savePath);
        }

        /// <summary>
        /// Relies on Starting having run first, since both the cancellation source and _task are
        /// set only there.
        /// </summary>
        private void TaskBase_Pausing(object sender, CmdEventArgs e)
        {
            CancelTokenSource.Cancel();
            _task.Wait();
        }

        /// <summary>
        /// 暂停。
        /// </summary>
        public void Pause()
        {
            TaskBase.Pause(null, null);
        }

        public void Start()
        {
            // The state machine is taken through PrepareToStart before Start.
            TaskBase.PrepareToStart(null, null);
            TaskBase.Start();
        }

        public Lib.Task.TaskStatus Status => TaskBase.Status;
        #endregion


        /// <summary>
        /// This class raises only Faulted itself; Progress and Finished go out through these
        /// protected methods.
        /// </summary>
        protected virtual void OnProgress(TwoSizesEventArgs e) => Progress?.Invoke(this, e);

        protected virtual void OnFaulted(FaultedEventArgs e) => Faulted?.Invoke(this, e);

        protected virtual void OnFinished() => Finished?.Invoke(this, EventArgs.Empty);


        #region Dispose
        /// <inheritdoc />
        public void Dispose()
        {
            Dispose(true);
            GC.SuppressFinalize(this);
        }

        ~RawTransferTask()
        {
            Dispose(false);
        }

        /// <summary>
        /// The lock and the flag make repeated Dispose calls do nothing. When called from the
        /// finalizer, disposing is false and the managed cancellation source is left alone.
        /// </summary>
        protected virtual void Dispose(bool disposing)
        {
            lock (LockDispose)
            {
                if (_disposed) return;

                if (disposing)
                {
                    // 释放托管状态(托管对象)。
                    CancelTokenSource?.Dispose();
                }

                _disposed = true;
            }
        }
        #endregion
    }
}
