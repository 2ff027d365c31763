using System;

namespace Lib.Transfer
{
    /// <summary>
    /// Carries the exception that put a transfer into the faulted state.
    /// </summary>
    public class TransFaultedEventArgs : EventArgs
    {
        public Exception Exception { get; }
        public TransFaultedEventArgs(Exception exception)
        {
            Exception = exception;
        }

    }
}
