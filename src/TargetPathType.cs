/*
 * Kinds of transfer target: local disk, FTP or NAS path.
 */
namespace Lib.Transfer
{
    /// <summary>
    /// 数据目标路径类型
    /// </summary>
    public enum TargetPathType
    {
        LocalDiskPath,
        FtpPath,
        NasPath
    }
}
