/*
 * Combines size reports from several sources into one current and total size. Each source's latest
 * pair is kept under its key, CurrSize is the sum of all of them, and TotalSize never falls below
 * InitTotalSize.
 */
using Lib.Base;

namespace Lib.Transfer
{
    public class MergeSize
    {
        private long _currSize;
        private long _totalSize;
        private long _initTotalSize;
        private readonly SyncDictionary<object, TwoSizesEventArgs> _dic = new SyncDictionary<object, TwoSizesEventArgs>();
        private readonly object _lockObj = new object();

        /// <summary>
        /// Replaces this source's previous report and re-sums every report. With InitTotalSize 1000
        /// and reports (200,400) and (300,500), CurrSize becomes 500 and TotalSize stays 1000;
        /// reports whose totals add up to 1200 raise TotalSize to 1200.
        /// </summary>
        public void Update(object t, long currSize, long totalSize)
        {
            lock (this._dic.SyncRoot)
            {
                this._dic[t] = new TwoSizesEventArgs(currSize, totalSize);
                long curr = 0;
                long total = 0;
                foreach (var ts in _dic.Values)
                {
                    curr += ts.CurrSize;
                    total += ts.TotalSize;
                }
                CurrSize = curr;
                if (this.InitTotalSize < total)
                {
                    TotalSize = total;
                }
            }
        }

        public long InitTotalSize
        {
            get { lock (_lockObj) { return _initTotalSize; } }
            // The nested TotalSize access re-enters the same lock, which Monitor allows.
            set
            {
                lock (_lockObj)
                {
                    _initTotalSize = value;
                    if (InitTotalSize > TotalSize)
                    {
                        TotalSize = InitTotalSize;
                    }
                }
            }
        }
        public long CurrSize
        {
            get { lock (_lockObj) { return _currSize; } }
            private set { lock (_lockObj) { _currSize = value; } }
        }

        public long TotalSize
        {
            get { lock (_lockObj) { return _totalSize; } }
            private set { lock (_lockObj) { _totalSize = value; } }
        }
    }
}
