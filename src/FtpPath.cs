namespace Lib.Transfer
{
    /// <summary>
    /// A file or folder on an FTP server. IsFileOverride replaces an existing target file instead of
    /// resuming it.
    /// </summary>
    public class FtpPath
    {
        public string Host { get; }
        public int Port { get; }
        public string UserName { get; }
        public string Password { get; }
        public string Path { get; }
        public bool IsDir { get; }
        public bool IsRecursive { get; }
        public bool IsFileOverride { get; }

        public FtpPath(string host, int port, string userName, string password, string path, bool isDir = false,
            bool isRecursive = false, bool isFileOverride = false)
        {
            Host = host;
            Port = port;
            UserName = userName;
            Password = password;
            Path = path;
            IsDir = isDir;
            IsRecursive = isRecursive;
            IsFileOverride = isFileOverride;
        }

        public override string ToString() => $"ftp://{Host}:{Port}{Path}";
    }
}
