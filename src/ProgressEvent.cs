using System;
using System.Diagnostics;

namespace Lib.Transfer
{
    /// <summary>
    /// Turns byte counts into progress: percent of the total, speed since the previous call, and
    /// the time left at that speed.
    /// </summary>
    public class ProgressEvent
    {
        private readonly Stopwatch _watch = new Stopwatch();
        private readonly object _lockObj = new object();
        private long _lastSize;

        public ProgressEventArgs DownLoaderProgress(long currSize, long totalSize)
        {
            lock (_lockObj)
            {
                var speed = 0;
                if (_watch.IsRunning && _watch.Elapsed.TotalSeconds > 0)
                {
                    speed = (int)Math.Min(int.MaxValue, Math.Max(0, currSize - _lastSize) / _watch.Elapsed.TotalSeconds);
                }
                _watch.Restart();
                _lastSize = currSize;
                var percent = totalSize > 0 ? (int)(currSize * 100 / totalSize) : 0;
                var leftTime = speed > 0 ? TimeSpan.FromSeconds((double)Math.Max(0, totalSize - currSize) / speed) : TimeSpan.Zero;
                return new ProgressEventArgs(currSize, totalSize, percent, leftTime, speed);
            }
        }
    }
}
