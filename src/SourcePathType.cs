/*
 * Kinds of transfer source: local disk, HTTP, FTP or stream.
 */
namespace Lib.Transfer
{
    /// <summary>
    /// 数据源路径类型
    /// </summary>
    public enum SourcePathType
    {
        LocalDiskPath,
        HttpPath,
        FtpPath,
        StreamPath
    }
}
