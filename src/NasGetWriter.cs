/*
 * Writes to a NAS location by treating its path as a local disk path and reusing
 * LocalDiskGetWriter's resume logic; the third LocalDiskPath argument is fixed at false.
 */
using System.IO;

namespace Lib.Transfer
{
    public sealed class NasGetWriter : IGetWriter
    {
        private readonly NasPath _path;

        public NasGetWriter(NasPath path)
        {
            _path = path;
        }

        public (Stream writeStream, long initPosition, bool isInitPositionEqualsTotalSize) GetWriteStream()
        {
            return LocalDiskGetWriter.GetWriteStream(new LocalDiskPath(_path.Path, _path.IsDir, false));
        }

        #region Dispose

        /// <inheritdoc />
        public void Dispose()
        {
        }
        #endregion

    }
}
