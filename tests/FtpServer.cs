using System;
using System.Diagnostics;
using System.IO;
using System.Net.Sockets;
using System.Threading;

namespace Lib.Transfer.Tests
{
    /// <summary>
    /// Debian's pyftpdlib on a free loopback port, with a user, a password and a temporary root;
    /// stopped by its process id.
    /// </summary>
    public sealed class FtpServer : IDisposable
    {
        public const string Host = "127.0.0.1";
        public const string User = "user";
        public const string Password = "secret";
        private readonly Process _process;

        public int Port { get; } = HttpFileServer.FreePort();
        public string Root { get; } = TestFiles.NewDir();

        public FtpServer()
            : this(false)
        {
        }

        /// <summary>
        /// listOnly turns MLSD and MLST off, so listings come as LIST lines, in which links show as
        /// links.
        /// </summary>
        internal FtpServer(bool listOnly)
        {
            var start = listOnly
                ? "-c \"from pyftpdlib import handlers, __main__; [handlers.FTPHandler.proto_cmds.pop(c) for c in ('MLSD', 'MLST')]; __main__.main()\""
                : "-m pyftpdlib";
            _process = Process.Start(new ProcessStartInfo("/usr/bin/python3",
                $"{start} -i {Host} -p {Port} -u {User} -P {Password} -d {Root} -w")
            {
                RedirectStandardError = true,
                RedirectStandardOutput = true,
            });
            _process.ErrorDataReceived += (sender, e) => { };
            _process.BeginErrorReadLine();
            _process.BeginOutputReadLine();
            for (var i = 0; ; i++)
            {
                try
                {
                    using (new TcpClient(Host, Port))
                    {
                        return;
                    }
                }
                catch (SocketException) when (i < 100 && !_process.HasExited)
                {
                    Thread.Sleep(100);
                }
            }
        }

        public FtpPath Path(string path, bool isDir = false, bool isRecursive = false, bool isFileOverride = false)
        {
            return new FtpPath(Host, Port, User, Password, path, isDir, isRecursive, isFileOverride);
        }

        /// <summary>
        /// Writes a file straight into the server's root; path is the remote path.
        /// </summary>
        public byte[] Make(string path, int size) => TestFiles.Make(Local(path), size);

        public string Local(string path) => System.IO.Path.Combine(Root, path.TrimStart('/'));

        public void Dispose()
        {
            Process.GetProcessById(_process.Id).Kill();
            _process.WaitForExit();
        }
    }
}
