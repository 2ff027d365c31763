/*
 * Reads a local file from a resume offset for the transfer loop.
 */
using System.IO;

namespace Lib.Transfer
{
    public sealed class LocalDiskGetReader : IGetReader
    {
        private FileStream _stream;
        private readonly LocalDiskPath _path;

        public LocalDiskGetReader(LocalDiskPath path)
        {
            _path = path;
        }

        public int ReadBufferSize => 8192;

        public (Stream readStream, long totalSize, bool finished) GetReadStream(long initPosition)
        {
            // FileShare.ReadWrite lets the file stay open for writing elsewhere while it is being
            // read.
            _stream = File.Open(_path.Path, FileMode.Open, FileAccess.Read, FileShare.ReadWrite);
            var fileSize = _stream.Length;
            // The stream is already open here even when nothing is returned; keeping it in _stream
            // lets Dispose close it.
            if (initPosition == fileSize)
                return (null, fileSize, true);
            _stream.Seek(initPosition, SeekOrigin.Begin);
            return (_stream, fileSize, false);
        }

        public long GetFileTotalSize()
        {
            // A directory has no content to copy, so it counts as size 0.
            if (_path.IsDir)
                return 0;
            return new FileInfo(_path.Path).Length;
        }

        #region Dispose

        /// <inheritdoc />
        public void Dispose()
        {
            _stream?.Dispose();
        }
        #endregion

    }
}
