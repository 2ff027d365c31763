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
                    SpinWait.SpinUntil(() => cts.IsCancellationRequested);
                }
            };

            await Assert.ThrowsAnyAsync<OperationCanceledException>(() => transfer.TransferAsync(cts.Token));

            Assert.True(new FileInfo(Path.Combine(dir, "b.bin")).Length < 1_000_000);
        }
    }
}
