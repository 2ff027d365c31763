/*
 * Runs MergeTransfer end to end against real temporary files: a folder copy with combined progress
 * and a limit on running children, a write to a NasPath target, a target whose parent folder is
 * absent, sources that are missing, and cancellation partway through. Each test builds
 * TransferPaths, wraps them in a paths creator, awaits TransferAsync, and then checks the bytes on
 * disk and the task statuses.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using Lib.Base;
using Xunit;

namespace Lib.Transfer.Tests
{
    using Task = System.Threading.Tasks.Task;

    public class MergeTransferTests
    {
        [Fact]
        public async Task MergeTransfer_CopiesAFolder_WithCombinedProgress_AndFinishes()
        {
            var dir = TestFiles.NewDir();
            // The four sizes add up to 240,000 bytes, and the progress check below waits for that
            // exact figure.
            var sizes = new[] { 30_000, 50_000, 70_000, 90_000 };
            var files = sizes.Select((size, i) => TestFiles.Make(Path.Combine(dir, "src", $"f{i}.bin"), size)).ToList();
            var paths = new TransferPaths(new List<TransferPath> { TestFiles.Local(Path.Combine(dir, "src"), Path.Combine(dir, "dst"), true, true) });
            // With the last argument set to 2, the test expects no more than two children to run
            // between Starting and Finished at once.
            var transfer = new MergeTransfer(new Dispatcher(), new SourceLocalDiskPathTransferPathsCreator(paths), 2);
            var reachedTotal = false;
            // The |= keeps the flag true once any event reports both the current size and the
            // total size at 240,000.
            transfer.Progress += (sender, e) => reachedTotal |= e.CurrSize == sizes.Sum() && e.TotalSize == sizes.Sum();
            var running = 0;
            var mostRunning = 0;
            // The handlers are attached when the child tasks are created, so the status changes
            // that follow are seen. Interlocked is used because those changes can arrive from
            // several threads.
            transfer.Task.ChildTasksCreated += (sender, e) => transfer.Task.Tasks.ForEach(child => child.StatusChanged += (s, change) =>
            {
                if (change.NewStatus == Lib.Task.TaskStatus.Starting)
                {
                    // The count after the increment is the number running right now, and
                    // mostRunning keeps the highest value seen.
                    mostRunning = Math.Max(mostRunning, Interlocked.Increment(ref running));
                }
                else if (change.NewStatus == Lib.Task.TaskStatus.Finished)
                {
                    Interlocked.Decrement(ref running);
                }
            });

            await transfer.TransferAsync(CancellationToken.None);

            for (var i = 0; i < sizes.Length; i++)
            {
                Assert.Equal(files[i], File.ReadAllBytes(Path.Combine(dir, "dst", $"f{i}.bin")));
            }
            Assert.True(reachedTotal);
            // A lower bound of 1 also proves that at least one child reached Starting.
            Assert.InRange(mostRunning, 1, 2);
            Assert.Equal(Lib.Task.TaskStatus.Finished, transfer.Task.Status);
        }

        [Fact]
        public async Task MergeTask_WritesToANasShare()
        {
            // A local folder stands in for the mounted share.
            var dir = TestFiles.NewDir();
            var bytes = TestFiles.Make(Path.Combine(dir, "a.bin"), 40_000);
            var target = new TargetPath(new NasPath(Path.Combine(dir, "share", "in"), true));
            var paths = new TransferPaths(new List<TransferPath> { new TransferPath(new SourcePath(new LocalDiskPath(Path.Combine(dir, "a.bin"))), target) });
            var transfer = new MergeTransfer(new Dispatcher(), new DefaultTransferPathsCreator(paths));

            await transfer.TransferAsync(CancellationToken.None);

            Assert.Equal(bytes, File.ReadAllBytes(Path.Combine(dir, "share", "in", "a.bin")));
        }

        [Fact]
        public async Task MergeTask_UnreachableNasShare_FaultsBeforeAnyCopy()
        {
            var dir = TestFiles.NewDir();
            TestFiles.Make(Path.Combine(dir, "a.bin"), 1_000);
            // Appending to the temp path string gives a unique folder that was never created, so
            // the parent of the share is absent.
            var share = Path.Combine(Path.GetTempPath() + "-missing-" + Guid.NewGuid().ToString("N"), "share");
            var paths = new TransferPaths(new List<TransferPath> { new TransferPath(new SourcePath(new LocalDiskPath(Path.Combine(dir, "a.bin"))), new TargetPath(new NasPath(share, true))) });
            var transfer = new MergeTransfer(new Dispatcher(), new DefaultTransferPathsCreator(paths));

            // The DirectoryNotFoundException is expected to reach the caller unwrapped.
            await Assert.ThrowsAsync<DirectoryNotFoundException>(() => transfer.TransferAsync(CancellationToken.None));

            Assert.Equal(Lib.Task.TaskStatus.Faulted, transfer.Task.Status);
            // Every child still in Created shows that no copy began before the fault.
            Assert.All(transfer.Task.Tasks, i => Assert.Equal(Lib.Task.TaskStatus.Created, i.Status));
            // The failed transfer must not create the target folder as a side effect.
            Assert.False(Directory.Exists(share));
        }

        [Fact]
        public async Task MergeTransfer_FailingChildren_FaultTheTaskWithTheirMessagesJoined()
        {
            var dir = TestFiles.NewDir();
            var bytes = TestFiles.Make(Path.Combine(dir, "good.bin"), 10_000);
            // Two of the three sources do not exist, so only good.bin can be copied.
            var paths = new TransferPaths(new[] { "missing1.bin", "good.bin", "missing2.bin" }
                .Select(i => TestFiles.Local(Path.Combine(dir, i), Path.Combine(dir, "dst"), isTargetDir: true)).ToList());
            var transfer = new MergeTransfer(new Dispatcher(), new DefaultTransferPathsCreator(paths), 3);

            // ThrowsAsync matches the exact type, so the failure must be a plain Exception and not
            // a subclass.
            var ex = await Assert.ThrowsAsync<Exception>(() => transfer.TransferAsync(CancellationToken.None));

            Assert.Contains("missing1.bin", ex.Message);
            Assert.Contains("missing2.bin", ex.Message);
            // The number of split parts minus one counts the "; " separators, and the test expects
            // exactly two.
            Assert.Equal(2, ex.Message.Split("; ").Length - 1);
            // The good file is still copied even though its siblings fail.
            Assert.Equal(bytes, File.ReadAllBytes(Path.Combine(dir, "dst", "good.bin")));
        }

        [Fact]
        public async Task MergeTransfer_CancelledToken_CancelsTheTaskAndStopsItsCopies()
        {
            var dir = TestFiles.NewDir();
            // The two files total 10,000,000 bytes, which sets the upper bound checked below.
            TestFiles.Make(Path.Combine(dir, "src", "a.bin"), 5_000_000);
            TestFiles.Make(Path.Combine(dir, "src", "b.bin"), 5_000_000);
            var paths = new TransferPaths(new List<TransferPath> { TestFiles.Local(Path.Combine(dir, "src"), Path.Combine(dir, "dst"), true, true) });
            var transfer = new MergeTransfer(new Dispatcher(), new SourceLocalDiskPathTransferPathsCreator(paths), 2);
            var cts = new CancellationTokenSource();
            transfer.Progress += (sender, e) =>
            {
                // Cancelled off the copying thread; this chunk waits long enough for the pause to
                // reach its copy.
                if (!cts.IsCancellationRequested)
                {
                    Task.Run(cts.Cancel);
                    Thread.Sleep(300);
                }
            };

            // ThrowsAnyAsync also accepts subclasses such as TaskCanceledException.
            await Assert.ThrowsAnyAsync<OperationCanceledException>(() => transfer.TransferAsync(cts.Token));
            long Copied() => Directory.GetFiles(Path.Combine(dir, "dst")).Sum(i => new FileInfo(i).Length);
            // This snapshot, compared again after the delay, shows that no copy keeps writing once
            // TransferAsync has returned.
            var copied = Copied();
            await Task.Delay(300);

            Assert.Equal(Lib.Task.TaskStatus.Canceled, transfer.Task.Status);
            // At least one byte must have been copied, but not all 10,000,000.
            Assert.InRange(copied, 1, 10_000_000 - 1);
            Assert.Equal(copied, Copied());
        }
    }
}
