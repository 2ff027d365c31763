/*
 * Merge task states: the lifecycle from Created through Finished, then the five start phases also
 * listed in MergeTaskStartStatus.
 */
namespace Lib.Transfer
{
    public enum MergeTaskStatus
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
        PathsGeting,
        TotalSizesGeting,
        ChildTaskStarting,
        ChildTaskStarted,
        Speeding,
    }
}
