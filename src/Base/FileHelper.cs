using System.Collections.Generic;
using System.IO;
using System.Threading;

namespace Lib.Base
{
    public static class FileHelper
    {
        /// <summary>
        /// Every folder and file below path, depth first: a folder's own entries come before the
        /// entries of its subfolders. A cancelled token yields an empty list for the rest.
        /// </summary>
        public static List<(string path, bool isDir)> GetRecursive(string path, CancellationToken token)
        {
            var list = new List<(string path, bool isDir)>();
            if (token.IsCancellationRequested)
            {
                return list;
            }
            var dirs = Directory.GetDirectories(path);
            foreach (var dir in dirs)
            {
                list.Add((dir, true));
            }
            foreach (var file in Directory.GetFiles(path))
            {
                list.Add((file, false));
            }
            foreach (var dir in dirs)
            {
                list.AddRange(GetRecursive(dir, token));
            }
            return list;
        }
    }
}
