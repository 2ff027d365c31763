/*
 * Expands each local disk source into one transfer path per file, each with its own JSON clone of
 * the target. A file stays as it is. A directory gives its top-level files, or every file under it
 * when recursive.
 */
using Lib.Base;
using Lib.Log;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Threading;

namespace Lib.Transfer
{
    public class SourceLocalDiskPathTransferPathsCreator : TransferPathsCreatorBase
    {
        public SourceLocalDiskPathTransferPathsCreator(TransferPaths paths)
            : base(paths)
        {
        }
        protected override List<TransferPath> GetTargetPaths(TransferPath path, CancellationToken token, LogWrapper log)
        {
            return GetPaths(path.SourcePath.LocalDiskPath, token, log)
              .ConvertAll(i => new SourcePath(new LocalDiskPath(i)))
              .ConvertAll(i => new TransferPath(i, path.TargetPath.JsonClone()));
        }
        private static List<string> GetPaths(LocalDiskPath srcPath, CancellationToken token, LogWrapper log)
        {
            log.Info($"source:{srcPath}");


            if (!srcPath.IsDir)
            {
                return new List<string>() { srcPath.Path };
            }
            List<string> list = new List<string>();

            if (!srcPath.IsRecursive)
            {
                // Directory.GetFiles without a search option returns only the files directly in
                // the directory.
                return Directory.GetFiles(srcPath.Path).ToList<string>();
            }


            // Directory entries from the walk are removed so that only files remain.
            var items = FileHelper.GetRecursive(srcPath.Path, token);
            items.RemoveAll(i => i.isDir);
            list.AddRange(items.ConvertAll(i => i.path));
            return list;
        }
    }
}
