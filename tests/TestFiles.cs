using System;
using System.IO;
using System.Runtime.CompilerServices;
using System.Threading;

namespace Lib.Transfer.Tests
{
    /// <summary>
    /// Temporary folders and files of random bytes for the tests.
    /// </summary>
    internal static class TestFiles
    {
        /// <summary>
        /// Pausing blocks pool threads until copies stop (RawTransfer.Pause) and the test classes run
        /// side by side on two cores, so the pool starts with enough threads not to starve.
        /// </summary>
        [ModuleInitializer]
        internal static void StartEnoughPoolThreads() => ThreadPool.SetMinThreads(32, 32);

        public static string NewDir()
        {
            var dir = Path.Combine(Path.GetTempPath(), "lib-transfer-tests", Guid.NewGuid().ToString("N"));
            Directory.CreateDirectory(dir);
            return dir;
        }

        public static byte[] Make(string path, int size)
        {
            var bytes = new byte[size];
            new Random(size).NextBytes(bytes);
            Directory.CreateDirectory(Path.GetDirectoryName(path));
            File.WriteAllBytes(path, bytes);
            return bytes;
        }

        public static TransferPath Local(string source, string target, bool isSourceDir = false, bool isTargetDir = false,
            bool isRecursive = false)
        {
            return new TransferPath(new SourcePath(new LocalDiskPath(source, isSourceDir, isRecursive)),
                new TargetPath(new LocalDiskPath(target, isTargetDir)));
        }
    }
}
