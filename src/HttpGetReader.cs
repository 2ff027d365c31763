/*
 * Downloads over HTTP with resume support. GetReadStream first gets the size from
 * GetFileTotalSize, which sends its own request and reads the response ContentLength. If the
 * offset already equals that size it reports completion. Otherwise it sends a second request, with
 * a byte range from the offset when that is above zero, and keeps the response so Dispose can
 * close it.
 */
using System.IO;
using System.Net;

namespace Lib.Transfer
{
    public sealed class HttpGetReader : IGetReader
    {
        private readonly HttpPath _path;
        private WebResponse _response;

        public HttpGetReader(HttpPath path)
        {
            _path = path;
        }

        public int ReadBufferSize => 1024;

        public (Stream readStream, long totalSize, bool finished) GetReadStream(long initPosition)
        {
            var fileSize = GetFileTotalSize();
            if (initPosition == fileSize)
                return (null, fileSize, true);
            var request = (HttpWebRequest)WebRequest.Create(_path.Path);
            if (initPosition > 0)
                request.AddRange(initPosition);
            _response = request.GetResponse();
            return (_response.GetResponseStream(), fileSize, false);
        }

        public long GetFileTotalSize()
        {
            using (var response = WebRequest.Create(_path.Path).GetResponse())
            {
                return response.ContentLength;
            }
        }

        #region Dispose

        /// <inheritdoc />
        public void Dispose()
        {
            _response?.Dispose();
        }
        #endregion
    }
}
