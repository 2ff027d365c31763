namespace Lib.Base
{
    /// <summary>
    /// Asks whether a file or a folder exists at a path.
    /// </summary>
    public interface IExists
    {
        bool FileExists(string path);

        bool DirectoryExists(string path);
    }
}
