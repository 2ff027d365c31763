/*
 * Serves an already open stream as a transfer source, with its length and buffer size taken from
 * the StreamPath.
 */
using System.IO;

namespace Lib.Transfer
{
    public sealed class StreamGetReader : IGetReader
    {
        private readonly StreamPath _path;

        public StreamGetReader(StreamPath path)
        {
            _path = path;
        }

        public int ReadBufferSize => _path.BufferSize;

        public (Stream readStream, long totalSize, bool finished) GetReadStream(long initPosition)
        {
            if (_path.StreamLength == initPosition)
                return (null, initPosition, true);
            // The stream is returned at its current position; initPosition only decides the
            // finished case.
            return (_path.Stream, _path.StreamLength, false);
        }

        public long GetFileTotalSize()
        {
            return _path.StreamLength;
        }

        #region Dispose

        /// <inheritdoc />
        public void Dispose()
        {
            // Disposing the reader closes the caller's stream.
            _path.Stream.Close();
        }
        #endregion
    }
}
