/*
 * Expands each FTP source into one transfer path per file, each with its own JSON clone of the
 * original target. A plain file stays as it is. A directory yields the files directly inside it,
 * or every file in its tree when recursive.
 */
using Lib.Base;
using Lib.Log;
using System;
using System.Collections.Generic;
using System.Threading;

namespace Lib.Transfer
{
    public class SourceFtpTransferPathsCreator : TransferPathsCreatorBase
    {
        /// <summary>
        /// Applies only to recursive expansion. More files than this throws, which makes the whole
        /// creation fail.
        /// </summary>
        private const long MaxItemCount = 5000;
        public SourceFtpTransferPathsCreator(TransferPaths path)
            : base(path)
        {
        }
        protected override List<TransferPath> GetTargetPaths(TransferPath path, CancellationToken token, LogWrapper log)
        {
            // Host, port and credentials are copied from the source into every new FtpPath, and
            // each entry is marked as a file.
            return GetPaths(path.SourcePath.FtpPath, token, log)
             .ConvertAll(i => new SourcePath(new FtpPath(path.SourcePath.FtpPath.Host, path.SourcePath.FtpPath.Port, path.SourcePath.FtpPath.UserName, path.SourcePath.FtpPath.Password, i.path, i.isDir)))
             .ConvertAll(i => new TransferPath(i, path.TargetPath.JsonClone()));
        }

        private static List<(string path, bool isDir)> GetPaths(FtpPath srcPath, CancellationToken token, LogWrapper log)
        {
            log.Info($"source:{srcPath}");

            if (!srcPath.IsDir)
            {
                return new List<(string path, bool isDir)>() { (srcPath.Path, false) };
            }
            List<(string path, bool isDir)> list = new List<(string path, bool isDir)>();

            if (!srcPath.IsRecursive)
            {
                using (var ftpCmd = new FtpCmd(srcPath.Host, srcPath.Port, srcPath.UserName, srcPath.Password))
                {
                    var items = ftpCmd.GetItems(srcPath.Path);
                    // Subdirectories are dropped, so only the directory's top-level files are
                    // transferred.
                    items.RemoveAll(i => i.Type == FluentFTP.FtpFileSystemObjectType.Directory);
                    list.AddRange(items.ConvertAll(i => (path: i.FullName, isDir: false)));
                }
                return list;
            }
            using (var ftpCmd = new FtpCmd(srcPath.Host, srcPath.Port, srcPath.UserName, srcPath.Password))
            {
                var items = ftpCmd.GetItemsRecursive(srcPath.Path, token, log);
                // Directories are needed only for the walk. The list keeps files alone, so the
                // count limit counts only files.
                items.RemoveAll(i => i.Type == FluentFTP.FtpFileSystemObjectType.Directory);
                list.AddRange(items.ConvertAll(i => (path: i.FullName, isDir: false)));
            }
            if (list.Count > MaxItemCount)
            {
                throw new Exception($"Too many files, File count({list.Count}) can not great than {MaxItemCount}.");
            }
            return list;
        }

    }
}
