namespace Lib.Transfer
{
    /// <summary>
    /// One job: where to read and where to write.
    /// </summary>
    public class TransferPath
    {
        public SourcePath SourcePath { get; }
        public TargetPath TargetPath { get; }

        public TransferPath(SourcePath sourcePath, TargetPath targetPath)
        {
            SourcePath = sourcePath;
            TargetPath = targetPath;
        }

        public override string ToString() => $"{SourcePath} => {TargetPath}";
    }
}
