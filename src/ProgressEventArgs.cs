/*
 * Reports one progress snapshot: current and total size, percentage, estimated time left and
 * speed, as forwarded by MergeTask from its task group.
 */
using System;

namespace Lib.Transfer
{
    public class ProgressEventArgs : EventArgs
    {
        public long CurrSize { get; }
        public long TotalSize { get; }
        public int Percent { get; }
        public TimeSpan LeftTime { get; }
        public int Speed { get; }

        public ProgressEventArgs(long currSize, long totalSize, int percent, TimeSpan leftTime, int speed)
        {
            CurrSize = currSize;
            TotalSize = totalSize;
            Percent = percent;
            LeftTime = leftTime;
            Speed = speed;
        }
        /// <summary>
        /// Formats every field as name:value pairs for logging, as MergeTask does on each progress
        /// report.
        /// </summary>
        public override string ToString()
        {
            return $"{nameof(CurrSize)}:{CurrSize}, {nameof(TotalSize)}:{TotalSize}, {nameof(Percent)}:{Percent}, {nameof(LeftTime)}:{LeftTime}, {nameof(Speed)}:{Speed}";
        }
    }
}
