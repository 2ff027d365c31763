/*
 * Moves files between local disk and the shared pyftpdlib fixture, then compares bytes read
 * straight from the server's root folder. Copy wraps one source and one target in a TransferPath
 * and awaits a single SimpleTransfer. Partial files written beforehand exercise resuming. The last
 * two tests expand a remote folder through SourceFtpTransferPathsCreator and MergeTransfer, and
 * the final one expects an expansion of more than 5000 files to fail before anything is copied.
 */
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Threading;
using Lib.Base;
using Xunit;

namespace Lib.Transfer.Tests
{
    using Task = System.Threading.Tasks.Task;

    public class FtpTransferTests : IClassFixture<FtpServer>
    {
        private readonly FtpServer _server;
        /// <summary>
        /// Each test instance gets its own local folder, so local targets never collide, while the
        /// server stays shared.
        /// </summary>
        private readonly string _dir = TestFiles.NewDir();

        public FtpTransferTests(FtpServer server)
        {
            _server = server;
        }

        private Task Copy(SourcePath source, TargetPath target) => new SimpleTransfer(new TransferPath(source, target)).TransferAsync();

        [Fact]
        public async Task FtpSource_Downloads_AndResumesAtTheOffset()
        {
            var bytes = _server.Make("/down/a.bin", 200_000);
            var local = Path.Combine(_dir, "part.bin");
            // The local file already holds the first 70,000 bytes. The second download must end as
            // the exact 200,000-byte file, not 270,000 bytes with the whole file appended.
            File.WriteAllBytes(local, bytes.Take(70_000).ToArray());

            await Copy(new SourcePath(_server.Path("/down/a.bin")), new TargetPath(new LocalDiskPath(Path.Combine(_dir, "whole.bin"))));
            await Copy(new SourcePath(_server.Path("/down/a.bin")), new TargetPath(new LocalDiskPath(local)));

            Assert.Equal(bytes, File.ReadAllBytes(Path.Combine(_dir, "whole.bin")));
            Assert.Equal(bytes, File.ReadAllBytes(local));
        }

        [Fact]
        public async Task FtpTarget_CreatesFolders_Overrides_Resumes_AndCreatesAFolderTarget()
        {
            var bytes = TestFiles.Make(Path.Combine(_dir, "a.bin"), 150_000);
            var source = new SourcePath(new LocalDiskPath(Path.Combine(_dir, "a.bin")));
            // This 500-byte file is replaced by the copy that sets isFileOverride.
            _server.Make("/up/old.bin", 500);
            Directory.CreateDirectory(Path.GetDirectoryName(_server.Local("/up/part.bin")));
            // The server already holds the first 60,000 of the 150,000 bytes. The upload without
            // override must end with exactly the 150,000 bytes, not an appended 210,000.
            File.WriteAllBytes(_server.Local("/up/part.bin"), bytes.Take(60_000).ToArray());

            // Neither /up/new nor /up/new/deep exists, so the upload must create both.
            await Copy(source, new TargetPath(_server.Path("/up/new/deep/a.bin")));
            await Copy(source, new TargetPath(_server.Path("/up/old.bin", isFileOverride: true)));
            await Copy(source, new TargetPath(_server.Path("/up/part.bin")));
            // Given straight to SimpleTransfer, the folder target is expected to be created but
            // left empty. Putting the source's file name into a folder target is done by
            // TransferPaths.Format.
            await Copy(source, new TargetPath(_server.Path("/up/folder", true)));

            Assert.Equal(bytes, File.ReadAllBytes(_server.Local("/up/new/deep/a.bin")));
            Assert.Equal(bytes, File.ReadAllBytes(_server.Local("/up/old.bin")));
            Assert.Equal(bytes, File.ReadAllBytes(_server.Local("/up/part.bin")));
            Assert.Empty(Directory.GetFileSystemEntries(_server.Local("/up/folder")));
        }

        [Theory]
        [InlineData(false, new[] { "a.bin", "b.bin" })]
        [InlineData(true, new[] { "a.bin", "b.bin", "c.bin" })]
        public async Task SourceFtpTransferPathsCreator_ExpandsARemoteFolder(bool isRecursive, string[] expected)
        {
            // Each theory case gets its own remote root, /treeFalse or /treeTrue, so the cases
            // never see each other's files on the shared server.
            var root = $"/tree{isRecursive}";
            var a = _server.Make($"{root}/a.bin", 1_000);
            _server.Make($"{root}/b.bin", 2_000);
            var c = _server.Make($"{root}/sub/c.bin", 3_000);
            var paths = new TransferPaths(new List<TransferPath>
            {
                new TransferPath(new SourcePath(_server.Path(root, true, isRecursive)), new TargetPath(new LocalDiskPath(Path.Combine(_dir, root.Trim('/')), true)))
            });

            // In the recursive case, c.bin is expected directly in the target folder rather than
            // under sub, so the expansion flattens the tree.
            await new MergeTransfer(new Dispatcher(), new SourceFtpTransferPathsCreator(paths), 2).TransferAsync(CancellationToken.None);

            var target = Path.Combine(_dir, root.Trim('/'));
            Assert.Equal(expected, Directory.GetFiles(target).Select(Path.GetFileName).OrderBy(i => i));
            Assert.Equal(a, File.ReadAllBytes(Path.Combine(target, "a.bin")));
            if (isRecursive)
            {
                Assert.Equal(c, File.ReadAllBytes(Path.Combine(target, "c.bin")));
            }
        }

        [Fact]
        public async Task SourceFtpTransferPathsCreator_MoreThan5000Files_FailsTheStart()
        {
            Directory.CreateDirectory(_server.Local("/many/sub"));
            // The loop runs from 0 to 5000 inclusive, which makes 5001 empty files; the error
            // message must name that count.
            for (var i = 0; i <= 5000; i++)
            {
                File.WriteAllBytes(_server.Local($"/many/sub/{i}.bin"), new byte[0]);
            }
            var paths = new TransferPaths(new List<TransferPath>
            {
                new TransferPath(new SourcePath(_server.Path("/many", true, true)), new TargetPath(new LocalDiskPath(Path.Combine(_dir, "many"), true)))
            });
            var transfer = new MergeTransfer(new Dispatcher(), new SourceFtpTransferPathsCreator(paths));

            var ex = await Assert.ThrowsAnyAsync<System.Exception>(() => transfer.TransferAsync(CancellationToken.None));

            Assert.Contains("5001", ex.Message);
            // The start fails before any copying: the task ends Faulted and the local target
            // folder is never created.
            Assert.Equal(Lib.Task.TaskStatus.Faulted, transfer.Task.Status);
            Assert.False(Directory.Exists(Path.Combine(_dir, "many")));
        }
    }
}
