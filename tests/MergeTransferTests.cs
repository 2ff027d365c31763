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
            var sizes = new[] { 30_000, 50_000, 70_000, 90_000 };
            var files = sizes.Select((size, i) => TestFiles.Make(Path.Combine(dir, "src", $"f{i}.bin"), size)).ToList();
            var paths = new TransferPaths(new List<TransferPath> { TestFiles.Local(Path.Combine(dir, "src"), Path.Combine(dir, "dst"), true, true) });
            var transfer = new MergeTransfer(new Dispatcher(), new SourceLocalDiskPathTransferPathsCreator(paths), 2);
            var reachedTotal = false;
            transfer.Progress += (sender, e) => reachedTotal |= e.CurrSize == sizes.Sum() && e.TotalSize == sizes.Sum();

            await transfer.TransferAsync(CancellationToken.None);

            for (var i = 0; i < sizes.Length; i++)
            {
                Assert.Equal(files[i], File.ReadAllBytes(Path.Combine(dir, "dst", $"f{i}.bin")));
            }
            Assert.True(reachedTotal);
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
            var share = Path.Combine(Path.GetTempPath() + "-missing-" + Guid.NewGuid().ToString("N"), "share");
            var paths = new TransferPaths(new List<TransferPath> { new TransferPath(new SourcePath(new LocalDiskPath(Path.Combine(dir, "a.bin"))), new TargetPath(new NasPath(share, true))) });
            var transfer = new MergeTransfer(new Dispatcher(), new DefaultTransferPathsCreator(paths));

            await Assert.ThrowsAsync<DirectoryNotFoundException>(() => transfer.TransferAsync(CancellationToken.None));

            Assert.Equal(Lib.Task.TaskStatus.Faulted, transfer.Task.Status);
            Assert.All(transfer.Task.Tasks, i => Assert.Equal(Lib.Task.TaskStatus.Created, i.Status));
            Assert.False(Directory.Exists(share));
        }
    }
}
