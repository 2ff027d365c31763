/*
 * Contract for raising ProgressEventArgs progress; TransferTask implements it.
 */
using System;

namespace Lib.Transfer
{
    /// <summary>
    /// IProgress
    /// </summary>
    public interface IProgress
    {
        event EventHandler<ProgressEventArgs> Progress;
    }
}
