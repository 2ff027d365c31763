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
    }
}
