/*
 * Reads a remote file over FTP for resumable transfers. GetReadStream connects and checks the
 * remote size. If the offset already equals that size, it reports the transfer complete; otherwise
 * it opens a binary read starting at the resume offset. The client it creates is kept so Dispose
 * can close it. GetFileTotalSize only asks for the size, on a short-lived connection of its own.
 */
using System.IO;
using FluentFTP;

namespace Lib.Transfer
{
    public sealed class FtpGetReader : IGetReader
    {
        private readonly FtpPath _path;
        private FtpClient _client;

        public FtpGetReader(FtpPath path)
        {
            _path = path;
        }

        public int ReadBufferSize => 8192;

        public (Stream readStream, long totalSize, bool finished) GetReadStream(long initPosition)
        {
            _client = new FtpClient(_path.Host, _path.Port, _path.UserName, _path.Password);

            long fileSize = _client.GetFileSize(_path.Path);
            if (initPosition == fileSize)
                return (null, fileSize, true);
            var stream = _client.OpenRead(_path.Path, FtpDataType.Binary, initPosition);
            return (stream, fileSize, false);
        }

        public long GetFileTotalSize()
        {
            using (var ftpClient = new FtpClient(_path.Host, _path.Port, _path.UserName, _path.Password))
            {
                return ftpClient.GetFileSize(_path.Path);
            }
        }

        #region Dispose

        /// <inheritdoc />
        public void Dispose()
        {
            _client?.Dispose();
        }
        #endregion
    }
}
