/*
 * Carries a single exception to event handlers, such as FtpCmd's Exception event.
 */
using System;

namespace Lib.Transfer
{
    public class ExceptionEventArgs : EventArgs
    {
        public Exception Exception { get; }
        public ExceptionEventArgs(Exception exception)
        {
            Exception = exception;
        }
    }
}
