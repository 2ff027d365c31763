/*
 * Prepares an FTP upload target and opens the stream a transfer writes into. For a directory path
 * it creates the directory and reports that nothing is left to write. For a file it first deletes
 * the remote file when overriding and makes sure the parent directory exists. It then resumes at
 * the remote size by appending, or writes a new file when no size is known. ReaderWriter passes
 * the returned offset on to the reader.
 */
using System;
using System.IO;
using FluentFTP;

namespace Lib.Transfer
{
    public sealed class FtpGetWriter : IGetWriter
    {
        private FtpClient _client;
        private readonly FtpPath _path;

        public FtpGetWriter(FtpPath path)
        {
            _path = path;
        }

        public (Stream writeStream, long initPosition, bool isInitPositionEqualsTotalSize) GetWriteStream()
        {
            _client = new FtpClient(_path.Host, _path.Port, _path.UserName, _path.Password);

            if (_path.IsDir)
            {
                if (!_client.DirectoryExists(_path.Path))
                {
                    try
                    {
                        _client.CreateDirectory(_path.Path);
                    }
                    catch (FtpCommandException)
                    {
                    }
                }
                return (null, -1, true);
            }

            // Deleting before the size lookup makes an overridden file count as new, so writing
            // starts from offset zero.
            if (_path.IsFileOverride && _client.FileExists(_path.Path))
            {
                _client.DeleteFile(_path.Path);
            }

            long fileSize = _client.GetFileSize(_path.Path);

            var targetDir = Path.GetDirectoryName(_path.Path);
            // Path.GetDirectoryName can return backslashes on Windows, but FTP paths need forward
            // slashes.
            targetDir = targetDir.Replace("\\", "/");
            if (!_client.DirectoryExists(targetDir))
            {
                try
                {
                    _client.CreateDirectory(targetDir);
                }
                catch (FtpCommandException)
                {
                }
            }

            // A negative size becomes offset 0, so the reader starts at the beginning of the
            // source.
            var initPosition = fileSize;
            if (initPosition < 0)
                initPosition = 0;

            if (fileSize == -1)//用fileSize为-1来判断文件是否为新建
                return (_client.OpenWrite(_path.Path, FtpDataType.Binary), initPosition, false);

            //之前存在，但是可能已经被删除，所以增加容错
            try
            {
                return (_client.OpenAppend(_path.Path, FtpDataType.Binary), initPosition, false);

            }
            catch (FtpCommandException e)
            {
                if (e.CompletionCode != "550")//550错误，远程服务器拒绝命令
                    throw;
                initPosition = 0;//之前创建了文件，但是又删掉，传输起始点为0
                return (_client.OpenWrite(_path.Path, FtpDataType.Binary), initPosition, false);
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
