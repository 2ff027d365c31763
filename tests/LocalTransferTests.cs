/*
 * Copies local files with SimpleTransfer and RawTransfer and checks the resulting bytes, progress,
 * cancellation, pause and resume, retries and a stream source. SimpleTransfer is awaited through
 * TransferAsync. RawTransfer is started with Start and reports through its Finished and Faulted
 * events, so those tests turn the events into awaited TaskCompletionSources. Progress handlers run
 * on the copying thread, which is why cancelling and pausing are moved off that thread.
 */
using System;
using System.IO;
using System.Threading;
using System.Threading.Tasks;
using Xunit;

namespace Lib.Transfer.Tests
{
    using Task = System.Threading.Tasks.Task;

    public class LocalTransferTests
    {
        [Fact]
        public async Task SimpleTransfer_CopiesOneFile_AndReportsProgressToTheTotal()
        {
            var dir = TestFiles.NewDir();
            var bytes = TestFiles.Make(Path.Combine(dir, "a.bin"), 100_000);
            var transfer = new SimpleTransfer(TestFiles.Local(Path.Combine(dir, "a.bin"), Path.Combine(dir, "out", "a.bin")));
            TwoSizesEventArgs last = null;
            transfer.Progress += (sender, e) => last = e;

            await transfer.TransferAsync();

            Assert.Equal(bytes, File.ReadAllBytes(Path.Combine(dir, "out", "a.bin")));
            // The last progress event must report the full 100,000 bytes as both the current and
            // the total size.
            Assert.Equal(100_000, last.CurrSize);
            Assert.Equal(100_000, last.TotalSize);
        }

        [Fact]
        public async Task SimpleTransfer_TokenCancelledMidCopy_CancelsTheTask()
        {
            var dir = TestFiles.NewDir();
            TestFiles.Make(Path.Combine(dir, "a.bin"), 1_000_000);
            var transfer = new SimpleTransfer(TestFiles.Local(Path.Combine(dir, "a.bin"), Path.Combine(dir, "b.bin")));
            var cts = new CancellationTokenSource();
            transfer.Progress += (sender, e) =>
            {
                // Cancel blocks until the copy stops, so it runs off the copying thread.
                if (!cts.IsCancellationRequested)
                {
                    Task.Run(cts.Cancel);
                    // The handler spins until the request is flagged, so this chunk is held until
                    // the next read can see the cancellation.
                    SpinWait.SpinUntil(() => cts.IsCancellationRequested);
                }
            };

            await Assert.ThrowsAnyAsync<OperationCanceledException>(() => transfer.TransferAsync(cts.Token));

            // The partial b.bin stays behind, shorter than the 1,000,000-byte source.
            Assert.True(new FileInfo(Path.Combine(dir, "b.bin")).Length < 1_000_000);
        }

        [Fact]
        public async Task RawTransfer_PauseThenStart_ResumesFromTheTargetLength_AndFinishesOnce()
        {
            var dir = TestFiles.NewDir();
            var bytes = TestFiles.Make(Path.Combine(dir, "a.bin"), 2_000_000);
            var transfer = new RawTransfer(TestFiles.Local(Path.Combine(dir, "a.bin"), Path.Combine(dir, "b.bin")));
            // RunContinuationsAsynchronously keeps the test's await from continuing inline on the
            // thread that raises Finished.
            var finished = new TaskCompletionSource<bool>(TaskCreationOptions.RunContinuationsAsynchronously);
            var finishedCount = 0;
            var faultedCount = 0;
            var paused = new ManualResetEventSlim();
            // Interlocked.Exchange moves this from 0 to 1 once, so only the first progress event
            // starts a pause, even if events arrive on several threads.
            var pausing = 0;
            transfer.Finished += (sender, e) => { Interlocked.Increment(ref finishedCount); finished.TrySetResult(true); };
            transfer.Faulted += (sender, e) => Interlocked.Increment(ref faultedCount);
            transfer.Progress += (sender, e) =>
            {
                // Pause blocks until the copy stops, so it runs on a thread of its own while this
                // chunk waits long enough for the cancel to be seen by the next read.
                if (Interlocked.Exchange(ref pausing, 1) == 0)
                {
                    new Thread(() => { transfer.Pause(); paused.Set(); }).Start();
                    Thread.Sleep(200);
                }
            };

            transfer.Start();
            paused.Wait();
            // This is the length of the target at the moment of the pause; it must lie strictly
            // between 0 and the full 2,000,000 bytes.
            var pausedLength = new FileInfo(Path.Combine(dir, "b.bin")).Length;
            // The second Start must complete the file so it matches the source byte for byte, with
            // exactly one Finished event and no Faulted event.
            transfer.Start();
            await finished.Task;

            Assert.InRange(pausedLength, 1, bytes.Length - 1);
            Assert.Equal(bytes, File.ReadAllBytes(Path.Combine(dir, "b.bin")));
            Assert.Equal(1, finishedCount);
            Assert.Equal(0, faultedCount);
        }

        [Fact]
        public async Task RawTransfer_MissingSource_FaultsAfterTheRetries()
        {
            var dir = TestFiles.NewDir();
            var transfer = new RawTransfer(TestFiles.Local(Path.Combine(dir, "missing.bin"), Path.Combine(dir, "b.bin")));
            var faulted = new TaskCompletionSource<Exception>();
            var finishedCount = 0;
            transfer.Finished += (sender, e) => finishedCount++;
            transfer.Faulted += (sender, e) => faulted.TrySetResult(e.Exception);
            var watch = System.Diagnostics.Stopwatch.StartNew();

            transfer.Start();

            Assert.IsType<FileNotFoundException>(await faulted.Task);
            // The source file does not exist. The transfer is expected to fault with
            // FileNotFoundException only after about two seconds; the check allows 1900 ms.
            // Finished must never be raised.
            Assert.True(watch.ElapsedMilliseconds >= 1900, "two retries one second apart come first");
            Assert.Equal(0, finishedCount);
        }

        [Fact]
        public async Task SimpleTransfer_ReadsACallersStream()
        {
            var dir = TestFiles.NewDir();
            var bytes = new byte[50_000];
            new Random(1).NextBytes(bytes);
            // The source is an in-memory stream of 50,000 seeded random bytes, and the copy must
            // reproduce it exactly.
            var source = new SourcePath(new StreamPath(new MemoryStream(bytes), bytes.Length, 4096));

            await new SimpleTransfer(new TransferPath(source, new TargetPath(new LocalDiskPath(Path.Combine(dir, "s.bin"))))).TransferAsync();

            Assert.Equal(bytes, File.ReadAllBytes(Path.Combine(dir, "s.bin")));
        }
    }
}
