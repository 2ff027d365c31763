/*
 * Carries the status a task left and the one it entered; TaskBase raises it after each accepted
 * status change.
 */
using System;

namespace Lib.Task
{
    public class StatusChangedEventArgs : EventArgs
    {
        public TaskStatus OldStatus { get; }
        public TaskStatus NewStatus { get; }

        public StatusChangedEventArgs(TaskStatus oldStatus, TaskStatus newStatus)
        {
            OldStatus = oldStatus;
            NewStatus = newStatus;
        }
    }
}
