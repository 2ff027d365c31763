/*
 * Start phases: gathering paths, totalling sizes, starting child tasks, speeding.
 */
namespace Lib.Transfer
{
    public enum MergeTaskStartStatus
    {
        PathsGeting,
        TotalSizesGeting,
        ChildTaskStarting,
        ChildTaskStarted,
        Speeding,
    }
}
