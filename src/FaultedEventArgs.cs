/*
 * Carries the exception that caused a fault to event handlers.
 */
using System;

namespace Lib.Transfer
{
    public class FaultedEventArgs : EventArgs
    {
        public Exception Exception { get; }
        public FaultedEventArgs(Exception exception)
        {
            Exception = exception;
        }

    }
}
