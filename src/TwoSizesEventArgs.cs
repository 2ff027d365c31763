/*
 * Carries a current and total size pair, as MergeSize stores one per source. Percent truncates
 * toward zero, e.g. 333 of 1000 gives 33.
 */
using System;

namespace Lib.Transfer
{
    public class TwoSizesEventArgs : EventArgs
    {
        public long CurrSize { get; }
        public long TotalSize { get; }
        public int Percent => (int)((Convert.ToDouble(CurrSize) / Convert.ToDouble(TotalSize)) * 100);
        public TwoSizesEventArgs(long currSize, long totalSize)
        {
            CurrSize = currSize;
            TotalSize = totalSize;
        }
    }
}
