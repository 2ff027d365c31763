/*
 * Source contract: buffer size, a stream from a resume offset, and the total size; disposable.
 */
using System;
using System.IO;

namespace Lib.Transfer
{
    public interface IGetReader : IDisposable
    {
        int ReadBufferSize { get; }

        (Stream readStream, long totalSize, bool finished) GetReadStream(long initPosition);

        long GetFileTotalSize();
    }
}
