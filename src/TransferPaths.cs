using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;

namespace Lib.Transfer
{
    /// <summary>
    /// The jobs of one batch.
    /// </summary>
    public class TransferPaths
    {
        public List<TransferPath> Paths { get; }

        public TransferPaths(List<TransferPath> paths)
        {
            Paths = paths;
        }

        public IEnumerable<SourcePath> SourcePaths => Paths.Select(i => i.SourcePath);

        /// <summary>
        /// Returns the jobs ready to run: a file source with a folder target writes the source's
        /// file name in that folder. Example: "/src/a.bin" into folder "/dst" writes "/dst/a.bin".
        /// </summary>
        public TransferPaths Format()
        {
            return new TransferPaths(Paths.ConvertAll(i =>
            {
                var name = GetFileName(i.SourcePath);
                if (i.SourcePath.IsDir || !i.TargetPath.IsDir || string.IsNullOrEmpty(name))
                {
                    return i;
                }
                var target = i.TargetPath;
                switch (target.TargetPathType)
                {
                    case TargetPathType.LocalDiskPath:
                        target = new TargetPath(new LocalDiskPath(Path.Combine(target.LocalDiskPath.Path, name)));
                        break;
                    case TargetPathType.FtpPath:
                        var ftp = target.FtpPath;
                        target = new TargetPath(new FtpPath(ftp.Host, ftp.Port, ftp.UserName, ftp.Password,
                            ftp.Path.TrimEnd('/') + "/" + name, false, false, ftp.IsFileOverride));
                        break;
                    case TargetPathType.NasPath:
                        target = new TargetPath(new NasPath(Path.Combine(target.NasPath.Path, name)));
                        break;
                }
                return new TransferPath(i.SourcePath, target);
            }));
        }

        /// <summary>
        /// Throws when the share of a NasPath target cannot be reached. The share is the root of the
        /// path: "\\host\share" on Windows, here the folder where it is mounted, as "/mnt/share".
        /// </summary>
        public void TryNetworkConnectForNasPath()
        {
            foreach (var nasPath in Paths.Select(i => i.TargetPath.NasPath).Where(i => i != null))
            {
                var root = Path.GetPathRoot(nasPath.Path);
                if (root.Length <= 1)
                {
                    root += string.Join("/", nasPath.Path.Split('/', StringSplitOptions.RemoveEmptyEntries).Take(2));
                }
                if (!Directory.Exists(root))
                {
                    throw new DirectoryNotFoundException($"NAS share {root} can not be reached.");
                }
            }
        }

        public override string ToString() => string.Join(Environment.NewLine, Paths);

        private static string GetFileName(SourcePath path)
        {
            switch (path.SourcePathType)
            {
                case SourcePathType.LocalDiskPath:
                    return Path.GetFileName(path.LocalDiskPath.Path);
                case SourcePathType.FtpPath:
                    return Path.GetFileName(path.FtpPath.Path);
                case SourcePathType.HttpPath:
                    return Path.GetFileName(new Uri(path.HttpPath.Path).LocalPath);
                default:
                    return null;
            }
        }
    }
}
