/*
 * Exercises MergeTask, its local-disk path creator, TransferTask and a RawTransferTask subclass.
 * FolderToFolder builds a single folder-to-folder local job under the test's own directory, which
 * the creator expands into one job per file. MergeTask is started, paused and restarted through
 * async calls. Meanwhile, event handlers fill counters and TaskCompletionSources that continue
 * asynchronously. The last test replaces Download with a stub that waits on the task's cancel
 * token, so Start, Pause and a throwing download can be checked without any real transfer.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using Lib.Base;
using Lib.Log;
using Xunit;

namespace Lib.Transfer.Tests
{
    using Task = System.Threading.Tasks.Task;
    using TaskStatus = Lib.Task.TaskStatus;

    public class MergeTaskTests
    {
        private readonly string _dir = TestFiles.NewDir();

        private TransferPaths FolderToFolder(string source, string target, bool isRecursive = false)
        {
            return new TransferPaths(new List<TransferPath> { TestFiles.Local(Path.Combine(_dir, source), Path.Combine(_dir, target), true, true, isRecursive) });
        }

        private static TaskCompletionSource<bool> NewSignal()
        {
            // Without this option, code awaiting the signal would run inline inside the event
            // handler, on the thread doing the transfer, after TrySetResult.
            return new TaskCompletionSource<bool>(TaskCreationOptions.RunContinuationsAsynchronously);
        }

        [Theory]
        [InlineData(false, new[] { "a.bin", "b.bin" })]
        [InlineData(true, new[] { "a.bin", "b.bin", "c.bin" })]
        public async Task SourceLocalDiskPathTransferPathsCreator_ExpandsAFolder_AndFormatNamesEachTarget(bool isRecursive, string[] expected)
        {
            TestFiles.Make(Path.Combine(_dir, "src", "a.bin"), 10);
            TestFiles.Make(Path.Combine(_dir, "src", "b.bin"), 10);
            TestFiles.Make(Path.Combine(_dir, "src", "sub", "c.bin"), 10);

            // Create returns the expanded jobs. Each target must name its own file inside dst, and
            // in the recursive case sub/c.bin lands directly in dst as c.bin.
            var paths = await new SourceLocalDiskPathTransferPathsCreator(FolderToFolder("src", "dst", isRecursive)).Create(CancellationToken.None, new LogWrapper("test"));

            Assert.Equal(expected.Select(i => Path.Combine(_dir, "dst", i)), paths.Paths.Select(i => i.TargetPath.LocalDiskPath.Path).OrderBy(i => i));
        }

        [Fact]
        public async Task MergeTask_PauseThenStart_FinishesTheRest_AndReportsItsStatus()
        {
            var files = Enumerable.Range(0, 3).Select(i => TestFiles.Make(Path.Combine(_dir, "src", $"f{i}.bin"), 3_000_000)).ToList();
            // The last argument here is 1, and the test expects f2.bin not to exist yet when the
            // pause comes.
            var task = new MergeTask(new Dispatcher(), new SourceLocalDiskPathTransferPathsCreator(FolderToFolder("src", "dst")), 1);
            var created = 0;
            var statuses = new List<MergeTaskStatus>();
            var progressed = NewSignal();
            var finished = NewSignal();
            task.ChildTasksCreated += (sender, e) => created++;
            // Status changes may be raised on other threads, so the shared list is locked.
            task.MergeTaskStatusInfoChanged += (sender, e) => { lock (statuses) statuses.Add(e.Value.MergeTaskStatus); };
            task.Finished += (sender, e) => finished.TrySetResult(true);
            task.Progress += (sender, e) =>
            {
                // The first chunk waits, so the pause reaches the copy before it ends.
                if (progressed.TrySetResult(true))
                {
                    // Holding the first chunk for 300 ms gives PauseAsync time to reach the copy
                    // before f0 ends.
                    Thread.Sleep(300);
                }
            };

            await task.StartAsync();
            await progressed.Task;
            await task.PauseAsync();
            var pausedStatus = task.Status;
            // Because the pause came while the first file was copying, the third file must not
            // have started yet.
            var thirdStarted = File.Exists(Path.Combine(_dir, "dst", "f2.bin"));
            await task.StartAsync();
            await finished.Task;

            Assert.Equal(TaskStatus.Paused, pausedStatus);
            Assert.False(thirdStarted);
            for (var i = 0; i < files.Count; i++)
            {
                Assert.Equal(files[i], File.ReadAllBytes(Path.Combine(_dir, "dst", $"f{i}.bin")));
            }
            // Pausing and restarting must not create the child tasks again. There are 3 child
            // tasks, and the total is 3 × 3,000,000 = 9,000,000 bytes.
            Assert.Equal(1, created);
            Assert.Equal(3, task.Tasks.Count);
            Assert.Equal(9_000_000, task.TotalSize);
            Assert.Contains(MergeTaskStatus.Paused, statuses);
            Assert.Equal(MergeTaskStatus.Finished, task.StatusInfo.MergeTaskStatus);
        }

        [Fact]
        public async Task MergeTask_PauseWhileSmallFilesFinish_Returns_AndTryResetRebuildsOnlyWhenStopped()
        {
            for (var i = 0; i < 40; i++)
            {
                TestFiles.Make(Path.Combine(_dir, "small", $"{i}.bin"), 1_000);
            }
            var other = TestFiles.Make(Path.Combine(_dir, "other", "o.bin"), 5_000);
            var task = new MergeTask(new Dispatcher(), new SourceLocalDiskPathTransferPathsCreator(FolderToFolder("small", "dst")), 2);
            var created = 0;
            var progressed = NewSignal();
            var finished = NewSignal();
            task.ChildTasksCreated += (sender, e) => created++;
            task.Progress += (sender, e) => progressed.TrySetResult(true);
            task.Finished += (sender, e) => finished.TrySetResult(true);
            var otherCreator = new SourceLocalDiskPathTransferPathsCreator(FolderToFolder("other", "dst"));

            await task.StartAsync();
            // TryReset is expected to refuse while the task is running.
            var resetWhileRunning = task.TryReset(otherCreator);
            await progressed.Task;
            // The 10-second limit turns a pause that never returns, while many small files are
            // finishing, into a failure instead of a hang.
            await task.PauseAsync().WaitAsync(TimeSpan.FromSeconds(10));
            // Once the task is paused, the reset succeeds and swaps the 40 small-file jobs for the
            // single job from "other". The restart then creates child tasks a second time, which
            // is why created reaches 2 and Tasks holds one task.
            var resetWhenPaused = task.TryReset(otherCreator);
            await task.StartAsync();
            await finished.Task.WaitAsync(TimeSpan.FromSeconds(10));

            Assert.False(resetWhileRunning);
            Assert.True(resetWhenPaused);
            Assert.Equal(2, created);
            Assert.Equal(other, File.ReadAllBytes(Path.Combine(_dir, "dst", "o.bin")));
            Assert.Single(task.Tasks);
        }

        [Fact]
        public async Task MergeTask_NullCreator_FaultsTheStart()
        {
            // The cast selects the constructor overload that takes a creator.
            var task = new MergeTask(new Dispatcher(), (TransferPathsCreatorBase)null);

            // StartAsync returns false, and the fault is kept as LastException, whose message
            // mentions the null.
            Assert.False(await task.StartAsync());

            Assert.Equal(TaskStatus.Faulted, task.Status);
            Assert.Contains("is null", task.LastException.Message);
        }

        [Fact]
        public async Task TransferTask_RaisesProgressPerChunk_AndThrottledDispatcherProgressOnTheDispatcherThread()
        {
            var dispatcher = new Dispatcher();
            var dispatcherThread = 0;
            // Invoke runs the action on the dispatcher's thread, so this records that thread's id
            // for the checks below.
            dispatcher.Invoke(() => dispatcherThread = Environment.CurrentManagedThreadId);
            var bytes = TestFiles.Make(Path.Combine(_dir, "a.bin"), 800_000);
            var task = new TransferTask(dispatcher, TestFiles.Local(Path.Combine(_dir, "a.bin"), Path.Combine(_dir, "b.bin")));
            var progress = 0;
            var statusChanges = 0;
            var dispatcherProgressThreads = new List<int>();
            var finished = NewSignal();
            task.Progress += (sender, e) => progress++;
            task.DispatcherProgress += (sender, e) => dispatcherProgressThreads.Add(Environment.CurrentManagedThreadId);
            task.StatusChanged += (sender, e) => statusChanges++;
            task.Finished += (sender, e) => finished.TrySetResult(Environment.CurrentManagedThreadId == dispatcherThread);
            var watch = System.Diagnostics.Stopwatch.StartNew();

            await task.TryFastPrepareToStartAsync();
            await task.StartAsync();

            Assert.True(await finished.Task, "finished on the dispatcher thread");
            Assert.Equal(bytes, File.ReadAllBytes(Path.Combine(_dir, "b.bin")));
            // One progress event per 8192-byte chunk, rounded up: 800,000 bytes give (800000 +
            // 8191) / 8192 = 98 events.
            Assert.Equal((bytes.Length + 8191) / 8192, progress);
            Assert.All(dispatcherProgressThreads, i => Assert.Equal(dispatcherThread, i));
            // DispatcherProgress is throttled: it must be raised at least once, and at most 1 +
            // the number of status changes + the whole seconds elapsed.
            Assert.InRange(dispatcherProgressThreads.Count, 1, 1 + statusChanges + (int)watch.Elapsed.TotalSeconds);
        }

        private sealed class WaitingDownload : RawTransferTask
        {
            public WaitingDownload(string remotePath)
                : base(remotePath, "save")
            {
            }

            public string Called { get; private set; }
            public Task Running { get; private set; }

            /// <summary>
            /// The stub records its arguments and throws IOException for "refused". Otherwise it
            /// returns a task that completes only when CancelTokenSource is cancelled.
            /// </summary>
            public override Task Download(string url, string savePath)
            {
                Called = $"{url}>{savePath}";
                if (url == "refused")
                {
                    throw new IOException(url);
                }
                var token = CancelTokenSource.Token;
                return Running = Task.Run(() => token.WaitHandle.WaitOne());
            }
        }

        [Fact]
        public void RawTransferTask_StartRunsDownload_PauseCancelsAndWaits_AndAThrowingDownloadFaults()
        {
            var download = new WaitingDownload("remote");
            var refused = new WaitingDownload("refused");
            Exception fault = null;
            refused.Faulted += (sender, e) => fault = e.Exception;

            download.Start();
            var startedStatus = download.Status;
            // Pause is expected to cancel the token and wait for Running, so Running is complete
            // right afterwards.
            download.Pause();
            refused.Start();
            // Disposing a task that was never started must not throw.
            new WaitingDownload("never started").Dispose();

            Assert.Equal("remote>save", download.Called);
            Assert.Equal(TaskStatus.Started, startedStatus);
            Assert.True(download.Running.IsCompleted);
            Assert.Equal(TaskStatus.Paused, download.Status);
            Assert.Equal(TaskStatus.Faulted, refused.Status);
            // The IOException thrown by Download reaches the Faulted handler with its message
            // "refused".
            Assert.Equal("refused", fault.Message);
        }
    }
}
