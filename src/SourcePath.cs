/*
 * Holds one source kind, chosen by the constructor that is called: each constructor sets
 * SourcePathType and one of the four path properties, and leaves the other three null.
 * GetGetReadSteam switches on that type to build the matching reader, and ToString prints the type
 * followed by whichever path is set.
 */
using System;

namespace Lib.Transfer
{
    /// <summary>
    /// Where a job reads from: one of the SourcePathType kinds, with its reader.
    /// </summary>
    public class SourcePath : IGetGetReader
    {
        public SourcePathType SourcePathType { get; }
        public LocalDiskPath LocalDiskPath { get; }
        public HttpPath HttpPath { get; }
        public FtpPath FtpPath { get; }
        public StreamPath StreamPath { get; }

        public SourcePath(LocalDiskPath path)
        {
            SourcePathType = SourcePathType.LocalDiskPath;
            LocalDiskPath = path;
        }

        public SourcePath(HttpPath path)
        {
            SourcePathType = SourcePathType.HttpPath;
            HttpPath = path;
        }

        public SourcePath(FtpPath path)
        {
            SourcePathType = SourcePathType.FtpPath;
            FtpPath = path;
        }

        public SourcePath(StreamPath path)
        {
            SourcePathType = SourcePathType.StreamPath;
            StreamPath = path;
        }

        /// <summary>
        /// Only local disk and FTP sources can be folders; HTTP and stream sources give false
        /// through the final fallback.
        /// </summary>
        public bool IsDir => LocalDiskPath?.IsDir ?? FtpPath?.IsDir ?? false;

        public IGetReader GetGetReadSteam()
        {
            switch (SourcePathType)
            {
                case SourcePathType.LocalDiskPath:
                    return new LocalDiskGetReader(LocalDiskPath);
                case SourcePathType.HttpPath:
                    return new HttpGetReader(HttpPath);
                case SourcePathType.FtpPath:
                    return new FtpGetReader(FtpPath);
                case SourcePathType.StreamPath:
                    return new StreamGetReader(StreamPath);
                default:
                    // Reached only by a SourcePathType value outside the four named cases, such as
                    // one cast from an integer.
                    throw new ArgumentOutOfRangeException();
            }
        }

        /// <summary>
        /// Casting each operand to object lets ?? chain across path types that share no base class,
        /// so the first non-null path is printed.
        /// </summary>
        public override string ToString() => $"{SourcePathType}:{(object)LocalDiskPath ?? (object)HttpPath ?? (object)FtpPath ?? StreamPath}";
    }
}
