using System;

namespace Lib.Transfer
{
    /// <summary>
    /// A failure of one task, reported through ExceptionsEventArgs.
    /// </summary>
    public class TaskException : Exception
    {
    }
}
