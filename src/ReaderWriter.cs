/*
 * Pairs a reader with a writer and opens both streams in the order that resuming needs.
 */
using System;
using System.IO;

namespace Lib.Transfer
{
    public sealed class ReaderWriter : IDisposable
    {
        private readonly IGetReader _getReadStream;
        private readonly IGetWriter _getWriteStream;

        public ReaderWriter(IGetReader getReadStream, IGetWriter getWriteStream)
        {
            _getReadStream = getReadStream;
            ReadBuffSize = getReadStream.ReadBufferSize;
            _getWriteStream = getWriteStream;
        }

        public void OpenSteam()
        {
            // The writer goes first because it reports how much is already written, and that
            // offset becomes the reader's starting point.
            var (writeStream, initPosition, isInitPositionEqualsTotalSize) = _getWriteStream.GetWriteStream();
            if (isInitPositionEqualsTotalSize)
            {
                // When the writer reports finished, no reader stream is opened, and ReadStream,
                // WriteStream, TotalSize and InitPosition keep their defaults.
                IsFinished = true;
                return;
            }

            WriteStream = writeStream;
            var (readStream, totalSize, finished) = _getReadStream.GetReadStream(initPosition);

            ReadStream = readStream;
            TotalSize = totalSize;
            InitPosition = initPosition;
            IsFinished = finished;
        }

        public Stream ReadStream { get; private set; }

        public Stream WriteStream { get; private set; }

        public long TotalSize { get; private set; }

        public long InitPosition { get; private set; }

        public bool IsFinished { get; private set; }

        public int ReadBuffSize { get; }

        /// <summary>
        /// Only the two streams are closed; the IGetReader and IGetWriter given to the constructor
        /// are not disposed here.
        /// </summary>
        public void Dispose()
        {
            ReadStream?.Dispose();
            WriteStream?.Dispose();
        }
    }
}
