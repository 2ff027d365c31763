/*
 * Serves one byte array from HttpListener on a loopback port, and answers an open-ended "bytes=N-"
 * Range with status 206 and the array from N on. Each Range header it receives is recorded for the
 * test to check. The constructor starts a background loop that handles one request at a time while
 * the listener is listening. FreePort is also used by the FTP fixture.
 */
using System;
using System.Collections.Concurrent;
using System.Net;
using System.Net.Sockets;

namespace Lib.Transfer.Tests
{
    using Task = System.Threading.Tasks.Task;

    /// <summary>
    /// Serves one file on loopback and honours "Range: bytes=N-"; keeps the Range headers it saw.
    /// </summary>
    internal sealed class HttpFileServer : IDisposable
    {
        private readonly HttpListener _listener = new HttpListener();
        private readonly byte[] _content;

        public string Url { get; }
        public ConcurrentQueue<string> Ranges { get; } = new ConcurrentQueue<string>();

        public HttpFileServer(byte[] content)
        {
            _content = content;
            var prefix = $"http://127.0.0.1:{FreePort()}/";
            _listener.Prefixes.Add(prefix);
            _listener.Start();
            // Every path under the prefix gets the same content; Url only adds a file name.
            Url = prefix + "file.bin";
            Task.Run(Serve);
        }

        public static int FreePort()
        {
            var listener = new TcpListener(IPAddress.Loopback, 0);
            listener.Start();
            // Port 0 makes the system choose a free port. Reading the port back and stopping the
            // listener leaves that port for the caller to use.
            var port = ((IPEndPoint)listener.LocalEndpoint).Port;
            listener.Stop();
            return port;
        }

        private async Task Serve()
        {
            while (_listener.IsListening)
            {
                var context = await _listener.GetContextAsync();
                var response = context.Response;
                long from = 0;
                var range = context.Request.Headers["Range"];
                if (range != null)
                {
                    Ranges.Enqueue(range);
                    // Only the open-ended form is parsed. For a 300,000-byte array,
                    // "bytes=100000-" gives from = 100000, and Content-Range becomes "bytes
                    // 100000-299999/300000".
                    from = long.Parse(range.Substring("bytes=".Length).TrimEnd('-'));
                    response.StatusCode = 206;
                    response.AddHeader("Content-Range", $"bytes {from}-{_content.Length - 1}/{_content.Length}");
                }
                // Without a Range header, from stays 0 and the whole array goes out with the
                // default status.
                response.ContentLength64 = _content.Length - from;
                try
                {
                    await response.OutputStream.WriteAsync(_content, (int)from, (int)(_content.Length - from));
                    response.Close();
                }
                catch (Exception)
                {
                    // The size request reads the headers only and closes early.
                }
            }
        }

        public void Dispose() => _listener.Close();
    }
}
