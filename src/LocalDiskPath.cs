namespace Lib.Transfer
{
    /// <summary>
    /// A file or folder on local disk; IsRecursive lets a folder source include its subfolders.
    /// </summary>
    public class LocalDiskPath
    {
        public string Path { get; }
        public bool IsDir { get; }
        public bool IsRecursive { get; }

        public LocalDiskPath(string path, bool isDir = false, bool isRecursive = false)
        {
            Path = path;
            IsDir = isDir;
            IsRecursive = isRecursive;
        }

        public override string ToString() => Path;
    }
}
