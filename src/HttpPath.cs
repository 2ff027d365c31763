namespace Lib.Transfer
{
    /// <summary>
    /// A file served over HTTP; Path is its URL.
    /// </summary>
    public class HttpPath
    {
        public string Path { get; }

        public HttpPath(string path)
        {
            Path = path;
        }

        public override string ToString() => Path;
    }
}
