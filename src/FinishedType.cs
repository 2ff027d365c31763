namespace Lib.Transfer
{
    /// <summary>
    /// Outcome of a transfer: not yet ended, completed, or ended with an error.
    /// </summary>
    public enum FinishedType
    {
        /// <summary>
        /// NotFinished
        /// </summary>
        NotFinished,

        /// <summary>
        /// Finished
        /// </summary>
        Finished,

        /// <summary>
        /// Faulted
        /// </summary>
        Faulted,
    }
}
