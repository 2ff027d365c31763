namespace Lib.Task
{
    /// <summary>
    /// States of a task, in the same order as the first members of MergeTaskStatus.
    /// </summary>
    public enum TaskStatus
    {
        Created,
        PrepareToStarting,
        PrepareToStarted,
        Starting,
        Started,
        Pausing,
        Paused,
        Canceling,
        Canceled,
        Faulted,
        Finished,
    }
}
