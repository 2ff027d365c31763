using System;
using System.Collections.Concurrent;
using System.Runtime.ExceptionServices;
using System.Threading;
using System.Threading.Tasks;

namespace Lib.Base
{
    using Task = System.Threading.Tasks.Task;

    /// <summary>
    /// One thread of its own that runs the delegates given to it one at a time, in order, as a UI
    /// thread does. Awaits on that thread continue on it.
    /// </summary>
    public class Dispatcher
    {
        private readonly BlockingCollection<Action> _queue = new BlockingCollection<Action>();
        private readonly Thread _thread;

        public Dispatcher()
        {
            _thread = new Thread(Run) { IsBackground = true, Name = nameof(Dispatcher) };
            _thread.Start();
        }

        private void Run()
        {
            SynchronizationContext.SetSynchronizationContext(new DispatcherSynchronizationContext(this));
            foreach (var action in _queue.GetConsumingEnumerable())
            {
                action();
            }
        }

        /// <summary>
        /// Runs the action on the dispatcher thread and returns when it returns; inline when already
        /// on that thread. An async lambda returns at its first await.
        /// </summary>
        public void Invoke(Action action)
        {
            if (Thread.CurrentThread == _thread)
            {
                action();
                return;
            }
            Exception error = null;
            using (var done = new ManualResetEventSlim())
            {
                _queue.Add(() =>
                {
                    try
                    {
                        action();
                    }
                    catch (Exception ex)
                    {
                        error = ex;
                    }
                    done.Set();
                });
                done.Wait();
            }
            if (error != null)
            {
                ExceptionDispatchInfo.Capture(error).Throw();
            }
        }

        /// <summary>
        /// Queues the function; the returned task ends when the function's task ends.
        /// </summary>
        public Task BeginInvoke(Func<Task> func)
        {
            var tcs = new TaskCompletionSource<Task>();
            _queue.Add(() =>
            {
                try
                {
                    tcs.SetResult(func());
                }
                catch (Exception ex)
                {
                    tcs.SetException(ex);
                }
            });
            return tcs.Task.Unwrap();
        }

        private sealed class DispatcherSynchronizationContext : SynchronizationContext
        {
            private readonly Dispatcher _dispatcher;

            public DispatcherSynchronizationContext(Dispatcher dispatcher)
            {
                _dispatcher = dispatcher;
            }

            public override void Post(SendOrPostCallback d, object state) => _dispatcher._queue.Add(() => d(state));

            public override void Send(SendOrPostCallback d, object state) => _dispatcher.Invoke(() => d(state));

            public override SynchronizationContext CreateCopy() => this;
        }
    }
}
