using System.IO;

namespace Lib.Transfer
{
    /// <summary>
    /// A caller's stream of StreamLength bytes, read BufferSize bytes at a time.
    /// </summary>
    public class StreamPath
    {
        public Stream Stream { get; }
        public long StreamLength { get; }
        public int BufferSize { get; }

        public StreamPath(Stream stream, long streamLength, int bufferSize = 8192)
        {
            Stream = stream;
            StreamLength = streamLength;
            BufferSize = bufferSize;
        }
    }
}
