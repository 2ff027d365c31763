/*
 * Commands are serialized by a one-slot SemaphoreSlim that is awaited, not blocked on. Every
 * status change goes through TrySetStatus, which swaps _status under a separate lock only when the
 * current value is one of the allowed source states. FinishAsync and FaultAsync skip the
 * semaphore, so a command that is awaiting handlers can find its expected state gone, and its own
 * final TrySetStatus then returns false. Each accepted change is logged, then raises
 * PropertyChanged, StatusChanged and, for Faulted, Faulted.
 */
using System;
using System.ComponentModel;
using System.Runtime.CompilerServices;
using System.Threading;
using System.Threading.Tasks;
using Lib.Transfer;

namespace Lib.Task
{
    using Task = System.Threading.Tasks.Task;

    /// <summary>
    /// A task whose Status moves through TaskStatus. Commands run one after another without blocking
    /// a thread. Finish and fault are taken at once, so they are neither lost while a command runs
    /// nor kept waiting behind it; a command then leaves the state they set.
    /// </summary>
    public abstract class TaskBase : INotifyPropertyChanged
    {
        /// <summary>
        /// Held for a whole command, including its awaited handlers. A Starting or Pausing handler
        /// must therefore not await another command on the same task, since that command waits for
        /// this one to release the semaphore.
        /// </summary>
        private readonly SemaphoreSlim _lockCmd = new SemaphoreSlim(1, 1);
        /// <summary>
        /// Guards only _status and LastException and is never held while events or handlers run, so
        /// handlers may read Status or call FinishAsync.
        /// </summary>
        private readonly object _lockStatus = new object();
        private TaskStatus _status = TaskStatus.Created;

        /// <summary>
        /// The states from which a start may begin, for this class and SyncTaskBase.
        /// </summary>
        internal static readonly TaskStatus[] PrepareFromStatuses =
            { TaskStatus.Created, TaskStatus.Paused, TaskStatus.Canceled, TaskStatus.Faulted };

        public event PropertyChangedEventHandler PropertyChanged;
        public event EventHandler<StatusChangedEventArgs> StatusChanged;
        public event Func<TaskBase, StaringEventArgs, Task> Starting;
        public event Func<TaskBase, CmdEventArgs, Task> Pausing;
        public event EventHandler Finished;
        public event EventHandler<FaultedEventArgs> Faulted;

        public TaskStatus Status
        {
            get { lock (_lockStatus) { return _status; } }
        }

        public Exception LastException { get; private set; }

        /// <summary>
        /// True where a start may begin.
        /// </summary>
        public bool CanPrepareToStarting => IsAny(Status, PrepareFromStatuses);

        public Task<bool> TryFastPrepareToStartAsync()
        {
            // When the first step finds the task outside PrepareFromStatuses, && skips the second
            // step and the result is false. Otherwise listeners see PrepareToStarting and then
            // PrepareToStarted.
            return RunCmdAsync(() => Task.FromResult(
                TrySetStatus(TaskStatus.PrepareToStarting, null, PrepareFromStatuses)
                && TrySetStatus(TaskStatus.PrepareToStarted, null, TaskStatus.PrepareToStarting)));
        }

        /// <summary>
        /// Awaits every Starting handler; one that throws or sets the Exception faults the task.
        /// </summary>
        public Task<bool> StartAsync()
        {
            return RunCmdAsync(async () =>
            {
                // Also accepts the PrepareFromStatuses states directly, so preparing first is
                // optional here. From any other state, such as Started or Finished, it returns
                // false without raising Starting.
                if (!TrySetStatus(TaskStatus.Starting, null, TaskStatus.PrepareToStarted, TaskStatus.Created,
                        TaskStatus.Paused, TaskStatus.Canceled, TaskStatus.Faulted))
                {
                    return false;
                }
                var e = new StaringEventArgs();
                // A thrown exception wins over e.Exception and skips the later handlers. A handler
                // that only sets e.Exception lets the rest run, and the last value set is used.
                var ex = await RaiseAsync(Starting, e) ?? e.Exception;
                if (ex != null)
                {
                    TrySetStatus(TaskStatus.Faulted, ex, TaskStatus.Starting);
                    return false;
                }
                // Returns false even after a clean start if a handler already moved the task to
                // Finished or Faulted through FinishAsync or FaultAsync.
                return TrySetStatus(TaskStatus.Started, null, TaskStatus.Starting);
            });
        }

        public Task<bool> PauseAsync(object sender = null, object args = null)
        {
            return RunCmdAsync(async () =>
                TrySetStatus(TaskStatus.Pausing, null, TaskStatus.Started)
                && await StopAsync(TaskStatus.Pausing, TaskStatus.Paused, new CmdEventArgs(sender, args)));
        }

        /// <summary>
        /// A running task is stopped through its Pausing handlers first.
        /// </summary>
        public Task<bool> CancelAsync(object sender = null, object args = null)
        {
            return RunCmdAsync(async () =>
            {
                // Read before the change to Canceling hides it; only a task that was Started needs
                // its Pausing handlers to stop it.
                var isRunning = Status == TaskStatus.Started;
                // A Faulted task can be canceled, but a Canceled, Finished or transitional task
                // cannot.
                if (!TrySetStatus(TaskStatus.Canceling, null, TaskStatus.Created, TaskStatus.PrepareToStarted,
                        TaskStatus.Started, TaskStatus.Paused, TaskStatus.Faulted))
                {
                    return false;
                }
                if (isRunning)
                {
                    return await StopAsync(TaskStatus.Canceling, TaskStatus.Canceled, new CmdEventArgs(sender, args));
                }
                return TrySetStatus(TaskStatus.Canceled, null, TaskStatus.Canceling);
            });
        }

        protected Task FinishAsync()
        {
            // Runs outside the command semaphore, so it takes effect even while a command awaits
            // handlers. Finished fires only when the change is accepted, so a second call, or a
            // call after Canceled, does nothing.
            if (TrySetStatus(TaskStatus.Finished, null, TaskStatus.Starting, TaskStatus.Started, TaskStatus.Pausing, TaskStatus.Paused))
            {
                Finished?.Invoke(this, EventArgs.Empty);
            }
            return Task.CompletedTask;
        }

        protected Task FaultAsync(Exception exception)
        {
            // Canceling is accepted here but not in FinishAsync, so a failure during a cancel
            // still faults the task. A fault arriving in Faulted, Finished or Canceled is dropped,
            // and LastException keeps its earlier value.
            TrySetStatus(TaskStatus.Faulted, exception, TaskStatus.Starting, TaskStatus.Started,
                TaskStatus.Pausing, TaskStatus.Paused, TaskStatus.Canceling);
            return Task.CompletedTask;
        }

        protected abstract void Log(string msg, Exception ex = null);

        protected virtual void OnPropertyChanged([CallerMemberName] string propertyName = null)
        {
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
        }

        private async Task<bool> StopAsync(TaskStatus stopping, TaskStatus stopped, CmdEventArgs e)
        {
            // A throwing Pausing handler skips the rest and leaves the task Faulted instead of
            // Paused or Canceled.
            var ex = await RaiseAsync(Pausing, e);
            if (ex != null)
            {
                TrySetStatus(TaskStatus.Faulted, ex, stopping);
                return false;
            }
            return TrySetStatus(stopped, null, stopping);
        }

        private async Task<bool> RunCmdAsync(Func<Task<bool>> cmd)
        {
            await _lockCmd.WaitAsync();
            try
            {
                return await cmd();
            }
            finally
            {
                _lockCmd.Release();
            }
        }

        /// <summary>
        /// Invokes the handlers one by one from GetInvocationList so that each returned Task is
        /// awaited; invoking the multicast delegate directly would return only the last handler's
        /// task.
        /// </summary>
        private async Task<Exception> RaiseAsync<T>(Func<TaskBase, T, Task> handlers, T e)
        {
            try
            {
                foreach (var handler in handlers?.GetInvocationList() ?? Array.Empty<Delegate>())
                {
                    await ((Func<TaskBase, T, Task>)handler)(this, e);
                }
            }
            catch (Exception ex)
            {
                return ex;
            }
            return null;
        }

        /// <summary>
        /// Moves to newStatus only from one of the from states; a fault keeps its exception.
        /// </summary>
        private bool TrySetStatus(TaskStatus newStatus, Exception exception, params TaskStatus[] from)
        {
            TaskStatus oldStatus;
            lock (_lockStatus)
            {
                oldStatus = _status;
                if (!IsAny(oldStatus, from))
                {
                    return false;
                }
                _status = newStatus;
                // A null exception leaves LastException as it was, so it still shows the most
                // recent fault after a later restart.
                if (exception != null)
                {
                    LastException = exception;
                }
            }
            // These notifications run after the lock is released. A listener that changes the
            // status again is therefore not blocked, but its own change notifies before the
            // remaining listeners of this change run.
            Log($"{oldStatus} => {newStatus}", exception);
            OnPropertyChanged(nameof(Status));
            StatusChanged?.Invoke(this, new StatusChangedEventArgs(oldStatus, newStatus));
            if (newStatus == TaskStatus.Faulted)
            {
                Faulted?.Invoke(this, new FaultedEventArgs(exception));
            }
            return true;
        }

        /// <summary>
        /// The params array lets callers list the allowed states inline; matching uses the enum's
        /// equality.
        /// </summary>
        internal static bool IsAny(TaskStatus status, params TaskStatus[] statuses)
        {
            return Array.IndexOf(statuses, status) >= 0;
        }
    }
}
