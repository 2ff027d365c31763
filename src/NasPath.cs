namespace Lib.Transfer
{
    /// <summary>
    /// A file or folder on a network share, written like a local path.
    /// </summary>
    public class NasPath
    {
        public string Path { get; }
        public bool IsDir { get; }

        public NasPath(string path, bool isDir = false)
        {
            Path = path;
            IsDir = isDir;
        }

        public override string ToString() => Path;
    }
}
