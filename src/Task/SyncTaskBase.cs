/*
 * Runs task commands synchronously: each command takes one lock, checks the current Status and
 * returns false when the task is in the wrong state. PrepareToStart accepts the same source states
 * as TaskBase and passes straight through PrepareToStarting to PrepareToStarted. Start and Pause
 * set a transitional status, raise their event through Run while still holding the lock, and land
 * on Started or Paused, or on Faulted when a handler fails.
 */
using System;
using Lib.Transfer;

namespace Lib.Task
{
    /// <summary>
    /// A task whose commands run synchronously, one at a time. A handler that throws faults it.
    /// </summary>
    public class SyncTaskBase
    {
        private readonly object _lockCmd = new object();

        public event EventHandler<StaringEventArgs> Starting;
        public event EventHandler<CmdEventArgs> Pausing;
        public event EventHandler<FaultedEventArgs> Faulted;

        public TaskStatus Status { get; private set; } = TaskStatus.Created;

        public bool PrepareToStart(object sender, object args)
        {
            lock (_lockCmd)
            {
                if (!TaskBase.IsAny(Status, TaskBase.PrepareFromStatuses))
                {
                    return false;
                }
                Status = TaskStatus.PrepareToStarting;
                Status = TaskStatus.PrepareToStarted;
                return true;
            }
        }

        public bool Start()
        {
            lock (_lockCmd)
            {
                // Unlike TaskBase.StartAsync, only a prepared task can start here, so
                // PrepareToStart must succeed first.
                if (Status != TaskStatus.PrepareToStarted)
                {
                    return false;
                }
                Status = TaskStatus.Starting;
                var e = new StaringEventArgs();
                return Run(() => Starting?.Invoke(this, e), () => e.Exception, TaskStatus.Started);
            }
        }

        public bool Pause(object sender, object args)
        {
            lock (_lockCmd)
            {
                if (Status != TaskStatus.Started)
                {
                    return false;
                }
                Status = TaskStatus.Pausing;
                return Run(() => Pausing?.Invoke(this, new CmdEventArgs(sender, args)), () => null, TaskStatus.Paused);
            }
        }

        /// <summary>
        /// Start's handlers can report failure by throwing or by setting
        /// StaringEventArgs.Exception, which getException reads after they all return. Pause passes
        /// a function that returns null, so only a throw faults it. A throw also skips the
        /// remaining handlers of that event.
        /// </summary>
        private bool Run(Action raise, Func<Exception> getException, TaskStatus okStatus)
        {
            Exception exception;
            try
            {
                raise();
                exception = getException();
            }
            catch (Exception ex)
            {
                exception = ex;
            }
            if (exception == null)
            {
                Status = okStatus;
                return true;
            }
            // Status is set before Faulted is raised, so Faulted handlers already see the Faulted
            // state.
            Status = TaskStatus.Faulted;
            Faulted?.Invoke(this, new FaultedEventArgs(exception));
            return false;
        }
    }
}
