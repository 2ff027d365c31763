/*
 * Downloads from HttpFileServer with SimpleTransfer twice: once into a new file, and once over a
 * file that already holds the first 100,000 bytes. Both results must match the 300,000 bytes
 * served.
 */
using System.IO;
using System.Linq;
using Xunit;

namespace Lib.Transfer.Tests
{
    using Task = System.Threading.Tasks.Task;

    public class HttpTransferTests
    {
        [Fact]
        public async Task HttpSource_Downloads_AndAResumedDownloadAsksForARange()
        {
            var dir = TestFiles.NewDir();
            var bytes = TestFiles.Make(Path.Combine(dir, "served.bin"), 300_000);
            using var server = new HttpFileServer(bytes);
            TransferPath ToFile(string name) => new TransferPath(new SourcePath(new HttpPath(server.Url)),
                new TargetPath(new LocalDiskPath(Path.Combine(dir, name))));

            await new SimpleTransfer(ToFile("whole.bin")).TransferAsync();
            File.WriteAllBytes(Path.Combine(dir, "part.bin"), bytes.Take(100_000).ToArray());
            await new SimpleTransfer(ToFile("part.bin")).TransferAsync();

            Assert.Equal(bytes, File.ReadAllBytes(Path.Combine(dir, "whole.bin")));
            Assert.Equal(bytes, File.ReadAllBytes(Path.Combine(dir, "part.bin")));
            // Only the resumed download sends a Range header, and it starts at the existing file
            // length; the fresh download sends none.
            Assert.Equal(new[] { "bytes=100000-" }, server.Ranges);
        }
    }
}
