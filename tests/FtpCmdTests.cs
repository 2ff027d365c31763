/*
 * Runs FtpCmd against the pyftpdlib fixture server and checks plain listing, recursive walking,
 * event-driven listing, existence and connection checks, and constructor argument checks. The
 * class fixture shares one server across the tests, and the constructor rebuilds the /cmd tree for
 * each test. The link test starts its own LIST-only server, because only LIST lines mark links.
 * The event tests turn the FileListReceived and Exception events into awaited
 * TaskCompletionSources, so a failure ends the wait instead of hanging it.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using FluentFTP;
using Xunit;

namespace Lib.Transfer.Tests
{
    using Task = System.Threading.Tasks.Task;

    public class FtpCmdTests : IClassFixture<FtpServer>
    {
        private readonly FtpServer _server;

        public FtpCmdTests(FtpServer server)
        {
            _server = server;
            // This runs for every test, because xUnit builds the test class anew each time while
            // the fixture server lives on.
            MakeTree(_server);
        }

        /// <summary>
        /// /cmd holds a.bin, d1 (d2 with c.bin), d3 (e.bin) and a link to a.bin.
        /// </summary>
        private static void MakeTree(FtpServer server)
        {
            server.Make("/cmd/a.bin", 10);
            server.Make("/cmd/d1/d2/c.bin", 10);
            server.Make("/cmd/d3/e.bin", 10);
            // CreateSymbolicLink throws when the path already exists, so the link is made only on
            // the first run against a given root.
            if (!File.Exists(server.Local("/cmd/link")))
            {
                File.CreateSymbolicLink(server.Local("/cmd/link"), server.Local("/cmd/a.bin"));
            }
        }

        /// <summary>
        /// The host and credentials are the same for every command; only the port tells the shared
        /// server from the LIST-only one.
        /// </summary>
        private static FtpCmd NewCmd(FtpServer server) => new FtpCmd(FtpServer.Host, server.Port, FtpServer.User, FtpServer.Password);

        [Fact]
        public void GetItems_DropsLinks_AndGetItemsRecursive_WalksDepthFirst_UntilCancelled()
        {
            // Only LIST lines mark links; MLSD lists a link as its target.
            using var server = new FtpServer(true);
            // The private server has its own temporary root, so the tree must be written again
            // there.
            MakeTree(server);
            using var cmd = NewCmd(server);

            // The link is not in the expected listing, so GetItems is expected to leave link
            // entries out. Sorting makes the check independent of the server's listing order.
            var items = cmd.GetItems("/cmd").Select(i => i.FullName).OrderBy(i => i);
            var walk = cmd.GetItemsRecursive("/cmd", CancellationToken.None).Select(i => i.FullName).ToList();
            var cancelled = cmd.GetItemsRecursive("/cmd", new CancellationToken(true));

            Assert.Equal(new[] { "/cmd/a.bin", "/cmd/d1", "/cmd/d3" }, items);
            Assert.Equal(new[] { "/cmd/a.bin", "/cmd/d1", "/cmd/d3" }, walk.Take(3).OrderBy(i => i));
            var d1 = new[] { "/cmd/d1/d2", "/cmd/d1/d2/c.bin" };
            var d3 = new[] { "/cmd/d3/e.bin" };
            // After the top level, each folder's subtree must come as one unbroken run. Where
            // /cmd/d1 falls among the first three decides whether d1's run or d3's run comes
            // first. Example: d1 at index 1 and d3 at index 2 require d2, c.bin, e.bin.
            Assert.Equal(walk.IndexOf("/cmd/d1") < walk.IndexOf("/cmd/d3") ? d1.Concat(d3) : d3.Concat(d1), walk.Skip(3));
            // An already-cancelled token is expected to yield an empty sequence; the sequence is
            // only enumerated here.
            Assert.Empty(cancelled);
        }

        [Fact]
        public async Task GetItemsRecursiveByEvent_SendsBatches_ThenOneEmptyEndBatch()
        {
            using var cmd = NewCmd(_server);
            var batches = new List<FileListReceivedEventArgs>();
            var end = new TaskCompletionSource<bool>();
            cmd.FileListReceived += (sender, e) => { batches.Add(e); if (e.IsEnd) end.TrySetResult(true); };
            cmd.Exception += (sender, e) => end.TrySetException(e.Exception);

            cmd.GetItemsRecursiveByEvent(new List<string> { "/cmd/d1", "/cmd/d3" });
            await end.Task;

            // Each string joins one batch with commas. The listings of /cmd/d1, /cmd/d1/d2 and
            // /cmd/d3 must arrive as three single-item batches in that order, so a subfolder's
            // listing comes before the next root given.
            Assert.Equal(new[] { "/cmd/d1/d2", "/cmd/d1/d2/c.bin", "/cmd/d3/e.bin" },
                batches.SkipLast(1).Select(b => string.Join(",", b.Items.Select(i => i.FullName))));
            Assert.All(batches.SkipLast(1), b => Assert.False(b.IsEnd));
            // The final batch only marks the end and carries no items.
            Assert.Empty(batches.Last().Items);
        }

        [Fact]
        public async Task GetItemsRecursiveByEvent_MissingFolder_RaisesExceptionAndNoEndBatch()
        {
            using var cmd = NewCmd(_server);
            var batches = new List<FileListReceivedEventArgs>();
            var failed = new TaskCompletionSource<Exception>();
            cmd.FileListReceived += (sender, e) => batches.Add(e);
            cmd.Exception += (sender, e) => failed.TrySetResult(e.Exception);

            cmd.GetItemsRecursiveByEvent(new List<string> { "/cmd/missing" });

            // A folder that does not exist is expected to surface as FtpCommandException through
            // the Exception event. No FileListReceived is raised, not even an end batch, so the
            // test waits on the fault.
            Assert.IsType<FtpCommandException>(await failed.Task);
            Assert.Empty(batches);
        }

        [Fact]
        public void ExistsAndConnectionChecks_AnswerFromTheServer()
        {
            using var cmd = NewCmd(_server);

            cmd.TestConnect();
            FtpCmd.TestConnection(FtpServer.Host, _server.Port, FtpServer.User, FtpServer.Password);

            Assert.True(cmd.FileExists("/cmd/a.bin"));
            Assert.False(cmd.FileExists("/cmd/none.bin"));
            Assert.True(cmd.DirectoryExists("/cmd/d1"));
            Assert.False(cmd.DirectoryExists("/cmd/none"));
            // A wrong password must make the static check throw; any exception type passes.
            Assert.ThrowsAny<Exception>(() => FtpCmd.TestConnection(FtpServer.Host, _server.Port, FtpServer.User, "wrong"));
        }

        [Fact]
        public void Constructor_RefusesPort0_AndBothCredentialsEmpty()
        {
            // Port 0 is refused with a plain Exception carrying exactly this message.
            Assert.Equal("Port can not be 0.", Assert.Throws<Exception>(() => new FtpCmd(FtpServer.Host, 0, "u", "p")).Message);
            // An empty user together with a null password is refused, while a user with a null
            // password is accepted on the next line.
            Assert.Throws<UserAndPasswordIsNullException>(() => new FtpCmd(FtpServer.Host, _server.Port, "", null));
            new FtpCmd(FtpServer.Host, _server.Port, "u", null).Dispose();
        }
    }
}
