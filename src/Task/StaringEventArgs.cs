using System;

namespace Lib.Task
{
    /// <summary>
    /// Given to Starting handlers; an Exception set here faults the task.
    /// </summary>
    public class StaringEventArgs : EventArgs
    {
        public Exception Exception { get; set; }
    }
}
