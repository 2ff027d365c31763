/*
 * Each task's Finished and Faulted events feed TaskEnded, and its Progress events update one
 * group-wide size that becomes the group's progress. StartAsync queues every unfinished task, and
 * StartNextAsync moves tasks from the waiting queue into the running list until runCount are
 * running. Each ended task leaves the running list and queues another StartNextAsync on the
 * dispatcher thread, and the call that finds nothing waiting or running raises the final event.
 * _lockObj guards the three lists; PauseAsync clears _isRunning to stop further starts.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Lib.Base;
using Lib.Task;

namespace Lib.Transfer
{
    using Task = System.Threading.Tasks.Task;

    /// <summary>
    /// Runs its tasks at most runCount at a time, the next as one ends. When none is left running or
    /// waiting it raises Faulted with the failed ones, if any, else Finished.
    /// </summary>
    public class TaskGroup<T> where T : TaskBase, IProgress
    {
        private readonly Dispatcher _dispatcher;
        private readonly int _runCount;
        private readonly MergeSize _mergeSize = new MergeSize();
        private readonly ProgressEvent _progressEvent = new ProgressEvent();
        private readonly object _lockObj = new object();
        private readonly Queue<T> _waiting = new Queue<T>();
        private readonly List<T> _running = new List<T>();
        private readonly List<T> _faulted = new List<T>();
        /// <summary>
        /// Read without the lock after each start, so volatile makes a pause from another thread
        /// visible there.
        /// </summary>
        private volatile bool _isRunning;

        public event EventHandler Finished;
        public event EventHandler<ListEventArgs<T>> Faulted;
        public event EventHandler<ProgressEventArgs> Progress;

        public List<T> Tasks { get; }

        public long TotalSize => _mergeSize.TotalSize;

        public TaskGroup(Dispatcher dispatcher, List<T> tasks, int runCount, long initTotalSize)
        {
            _dispatcher = dispatcher;
            Tasks = tasks;
            _runCount = runCount;
            _mergeSize.InitTotalSize = initTotalSize;
            foreach (var task in tasks)
            {
                // Handlers are attached once, so the same task objects serve every later
                // StartAsync of this group.
                task.Finished += (sender, e) => TaskEnded(task, false);
                task.Faulted += (sender, e) => TaskEnded(task, true);
                task.Progress += (sender, e) =>
                {
                    // The group progress comes from _mergeSize's CurrSize and TotalSize through
                    // one shared ProgressEvent, so speed and time left describe the whole group
                    // rather than one task.
                    _mergeSize.Update(task, e.CurrSize, e.TotalSize);
                    Progress?.Invoke(this, _progressEvent.DownLoaderProgress(_mergeSize.CurrSize, _mergeSize.TotalSize));
                };
            }
        }

        /// <summary>
        /// Starts every task that has not finished.
        /// </summary>
        public Task StartAsync()
        {
            lock (_lockObj)
            {
                _isRunning = true;
                // Clearing the lists makes a restart retry earlier faulted, paused or canceled
                // tasks, since only Finished ones are skipped, and report only this run's
                // failures.
                _waiting.Clear();
                _running.Clear();
                _faulted.Clear();
                Tasks.Where(i => i.Status != TaskStatus.Finished).ToList().ForEach(_waiting.Enqueue);
            }
            // The returned task covers only the starts made by this call; later starts run on the
            // dispatcher as tasks end.
            return StartNextAsync();
        }

        /// <summary>
        /// Pauses the running tasks and starts no more.
        /// </summary>
        public Task PauseAsync()
        {
            List<T> running;
            lock (_lockObj)
            {
                _isRunning = false;
                running = _running.ToList();
            }
            // Paused tasks stay in _running until the next StartAsync clears the lists and queues
            // them again.
            return Task.WhenAll(running.Select(i => i.PauseAsync()));
        }

        private void TaskEnded(T task, bool isFaulted)
        {
            lock (_lockObj)
            {
                // Ignores a second end of the same task, an end of a task this run did not start,
                // and ends that arrive after StartAsync cleared the lists.
                if (!_running.Remove(task))
                {
                    return;
                }
                if (isFaulted)
                {
                    _faulted.Add(task);
                }
            }
            // Queued rather than awaited, so the ended task's event handler returns at once, and
            // these follow-up starts run one at a time on the dispatcher thread.
            _dispatcher.BeginInvoke(StartNextAsync);
        }

        private async Task StartNextAsync()
        {
            // Example with runCount 2 and tasks A, B, C: this loop starts A and B, then returns
            // because both slots are full. When A ends, a queued call starts C. When B and C have
            // ended, the second of those calls finds nothing waiting or running and raises
            // Finished, or Faulted if any of them failed.
            while (true)
            {
                T task;
                List<T> faulted;
                lock (_lockObj)
                {
                    // This is the exit for a paused group and for full slots; the next TaskEnded
                    // calls this method again.
                    if (!_isRunning || _running.Count >= _runCount)
                    {
                        return;
                    }
                    if (_waiting.Count > 0)
                    {
                        task = _waiting.Dequeue();
                        _running.Add(task);
                    }
                    else
                    {
                        // Each task still running calls again when it ends, and the call after the
                        // last end raises the final event.
                        if (_running.Count > 0)
                        {
                            return;
                        }
                        // Cleared under the lock, so any other concurrent caller returns at the
                        // check above and only one caller raises the final event for this run.
                        _isRunning = false;
                        task = null;
                    }
                    faulted = _faulted.ToList();
                }
                if (task == null)
                {
                    if (faulted.Count > 0)
                    {
                        Faulted?.Invoke(this, new ListEventArgs<T>(faulted));
                    }
                    else
                    {
                        Finished?.Invoke(this, EventArgs.Empty);
                    }
                    return;
                }
                await task.TryFastPrepareToStartAsync();
                await task.StartAsync();
                // A pause that came before this start could not stop it, so it is paused now.
                if (!_isRunning)
                {
                    await task.PauseAsync();
                }
            }
        }
    }
}
