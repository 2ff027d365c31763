/*
 * Opens a local file for resumed writing, or creates a directory target; the static overload is
 * shared with NasGetWriter.
 */
using System.IO;

namespace Lib.Transfer
{
    public sealed class LocalDiskGetWriter : IGetWriter
    {
        private readonly LocalDiskPath _path;

        public LocalDiskGetWriter(LocalDiskPath path)
        {
            _path = path;
        }

        public (Stream writeStream, long initPosition, bool isInitPositionEqualsTotalSize) GetWriteStream()
        {
            return GetWriteStream(_path);
        }

        public static (Stream writeStream, long initPosition, bool isInitPositionEqualsTotalSize) GetWriteStream(
            LocalDiskPath path)
        {
            if (path.IsDir)
            {
                if (!Directory.Exists(path.Path))
                {
                    Directory.CreateDirectory(path.Path);
                }

                // Returning -1 and true makes ReaderWriter mark the transfer finished without
                // opening a reader.
                return (null, -1, true);
            }

            FileStream writeStream;
            var directoryName = Path.GetDirectoryName(path.Path);

            if (!Directory.Exists(directoryName))
            {
                Directory.CreateDirectory(directoryName);
            }

            if (!File.Exists(path.Path))
            {
                writeStream = File.Create(path.Path);
            }
            else
            {
                writeStream = File.OpenWrite(path.Path);
            }

            // A freshly opened stream sits at 0, so seeking Length from the current position lands
            // at the end. With 4096 bytes already present, writing resumes at 4096 and the reader
            // is asked to start there too.
            writeStream.Seek(writeStream.Length, SeekOrigin.Current);
            long initPosition = writeStream.Length;

            return (writeStream, initPosition, false);
        }

        #region Dispose

        /// <inheritdoc />
        public void Dispose()
        {
        }
        #endregion

    }
}
