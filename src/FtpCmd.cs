/*
 * Wraps one FluentFTP client for a single server and lists directories, removing symbolic link
 * entries from every listing. Results come as a flat list for one directory, as a depth-first list
 * of a whole tree, or as batches raised through FileListReceived from a background task and closed
 * by an empty IsEnd batch. When a connection test or listing fails, Reset disposes the client and
 * builds a new one from the stored host, port and credentials. Listing failures are also raised
 * through the Exception event.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;

using FluentFTP;
using Lib.Base;
using Lib.Log;

namespace Lib.Transfer
{
    using Task = System.Threading.Tasks.Task;

    public sealed class FtpCmd : IDisposable, IExists
    {
        public event EventHandler<FileListReceivedEventArgs> FileListReceived;
        private FtpClient _client;
        private readonly string _host;
        private readonly int _port;
        private readonly string _userName;
        private readonly string _password;

        public event EventHandler<ExceptionEventArgs> Exception;
        private readonly object _lockDispose = new object();

        /// <summary>
        /// Rejects port 0. Credentials are rejected only when both user name and password are null
        /// or empty, so either one alone may be empty.
        /// </summary>
        public FtpCmd(string host, int port, string userName, string password)
        {
            if (port == 0)
            {
                throw new Exception("Port can not be 0.");
            }

            if (string.IsNullOrEmpty(userName) && string.IsNullOrEmpty(password))
            {
                throw new UserAndPasswordIsNullException();
            }

            _host = host;
            _port = port;
            _userName = userName;
            _password = password;
            _client = new FtpClient(host, port, userName, password);
        }
        /// <summary>
        /// Connects and disconnects on the instance's own client. On any failure the client is
        /// replaced before the exception is rethrown.
        /// </summary>
        public void TestConnect()
        {
            try
            {
                _client.Connect();
                _client.Disconnect();
            }
            catch
            {
                this.Reset();
                throw;
            }
        }
        public List<FtpListItem> GetItems(string path)
        {
            try
            {
                var items = _client.GetListing(path).ToList();
                Filter(items);
                return items;
            }
            catch (Exception ex)
            {
                Reset();
                OnException(new ExceptionEventArgs(ex));
                throw;
            }
        }
        /// <summary>
        /// Returns at once because the listing runs on a thread-pool task. Its errors reach callers
        /// only through the Exception event, and in that case no IsEnd batch is raised.
        /// </summary>
        public void GetItemsRecursiveByEvent(List<string> paths)
        {
            Task.Run(() =>
            {
                try
                {
                    foreach (string path in paths)
                    {
                        this.GetItemsRecursiveByEvent(path);
                    }

                    // Signals completion with an empty batch flagged IsEnd, after every requested
                    // path has been walked.
                    Invoke(new List<FtpListItem>(), true);

                }
                catch (Exception ex)
                {
                    Reset();
                    OnException(new ExceptionEventArgs(ex));
                }
            });
        }
        /// <summary>
        /// Cancellation is checked only on entry, so a cancel during the walk returns what was
        /// collected so far, with the remaining subtrees empty. Each directory's items come before
        /// its children's: if the listing of / returns f1 and then directory d holding f2, the
        /// result is f1, d, f2.
        /// </summary>
        public List<FtpListItem> GetItemsRecursive(string path, CancellationToken token, LogWrapper log = null)
        {
            if (token.IsCancellationRequested)
            {
                return new List<FtpListItem>();
            }
            var list = new List<FtpListItem>();

            log?.Info($"GetDir:{path}");
            var items = _client.GetListing(path).ToList();
            Filter(items);

            if (log != null)
            {
                items.ForEach(i =>
                            log.Info($"{(i.Type == FtpFileSystemObjectType.Directory ? "[Dir]" : "")}{i.FullName}"));
            }
            list.AddRange(items);
            foreach (var item in items)
            {
                if (item.Type == FtpFileSystemObjectType.Directory)
                {
                    list.AddRange(GetItemsRecursive(item.FullName, token, log));
                }
            }
            return list;
        }

        public void Dispose()
        {
            _client?.Dispose();
        }
        /// <summary>
        /// Uses its own temporary client, so the instance's client is untouched.
        /// </summary>
        public static void TestConnection(string host, int port, string userName, string password)
        {
            using (var tempClient = new FtpClient(host, port, userName, password))
            {
                tempClient.Connect();
                tempClient.Disconnect();
            }
        }

        private void OnFileListReceived(FileListReceivedEventArgs e)
        {
            FileListReceived?.Invoke(this, e);
        }
        private void OnException(ExceptionEventArgs e)
        {
            Exception?.Invoke(this, e);
        }
        /// <summary>
        /// Empty batches are dropped unless they are the final IsEnd marker.
        /// </summary>
        private void Invoke(List<FtpListItem> list, bool isEnd)
        {
            if (list.Count == 0 && !isEnd)
            {
                return;
            }
            OnFileListReceived(new FileListReceivedEventArgs(list, isEnd));
        }
        private void GetItemsRecursiveByEvent(string path)
        {
            var items = this._client.GetListing(path).ToList();
            Filter(items);
            Invoke(items, false);
            foreach (var item in items)
            {
                if (item.Type == FtpFileSystemObjectType.Directory)
                {
                    GetItemsRecursiveByEvent(item.FullName);
                }
            }
        }

        /// <summary>
        /// Removes symbolic link entries in place, so callers and listeners never see them.
        /// </summary>
        private static void Filter(List<FtpListItem> items)
        {
            items.RemoveAll(i => i.Type == FtpFileSystemObjectType.Link);
        }

        /// <summary>
        /// Dispose errors are swallowed so the replacement client is always created. Event
        /// subscribers stay attached because only the client object changes.
        /// </summary>
        private void Reset()
        {
            try
            {
                this.Dispose();
            }
            catch
            {
            }
            this._client = new FtpClient(_host, _port, _userName, _password);
        }
        public bool FileExists(string path)
        {
            return this._client.FileExists(path);
        }
        public bool DirectoryExists(string path)
        {
            return this._client.DirectoryExists(path);
        }
    }
}
