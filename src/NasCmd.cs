/*
 * DirInfo holds a full path and derives Name as its last segment, e.g. C:\data\logs gives logs;
 * NasCmd keeps host and credentials.
 */
using System.IO;
using Lib.Base;


namespace Lib.Transfer
{
    public class DirInfo
    {
        public string FullName { get; }

        public string Name => Path.GetFileName(this.FullName);

        public DirInfo(string fullName)
        {
            this.FullName = fullName;
        }
    }

    public sealed class NasCmd
    {
        private readonly string _host;
        private readonly string _userName;
        private readonly string _password;
    }
}
