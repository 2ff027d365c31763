/*
 * Target contract: opens the write stream and says where writing resumes, or that nothing remains.
 */
using System;
using System.IO;

namespace Lib.Transfer
{
    public interface IGetWriter : IDisposable
    {
        /// <summary>
        /// 获取写入流
        /// </summary>
        (Stream writeStream, long initPosition, bool isInitPositionEqualsTotalSize) GetWriteStream();
    }
}
