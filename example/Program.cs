/*
 * Checks for exactly two arguments and builds one source-to-target pair from their full paths. It
 * hands the pair to a transfer that runs on a new dispatcher thread, prints each progress report,
 * and after the awaited transfer prints how many tasks its group holds.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Threading;
using Lib.Base;
using Lib.Transfer;

// Copies a local file, or the files of a local folder, into a local folder, printing progress.
if (args.Length != 2)
{
    Console.WriteLine("usage: dotnet run --project example -- <source file or folder> <target folder>");
    // Exit code 1 marks a wrong argument count; 0 below marks a transfer that returned.
    return 1;
}
var source = Path.GetFullPath(args[0]);
// The source counts as a folder only if a directory exists at that full path, while the target is
// always marked as a folder.
var paths = new TransferPaths(new List<TransferPath>
{
    new TransferPath(new SourcePath(new LocalDiskPath(source, Directory.Exists(source))),
        new TargetPath(new LocalDiskPath(Path.GetFullPath(args[1]), true)))
});
var transfer = new MergeTransfer(new Dispatcher(), new SourceLocalDiskPathTransferPathsCreator(paths), 2);
transfer.Progress += (sender, e) => Console.WriteLine($"progress {e.Percent}% {e.CurrSize}/{e.TotalSize} bytes");
await transfer.TransferAsync(CancellationToken.None);
Console.WriteLine($"done: {transfer.Task.Tasks.Count} file(s) copied");
return 0;
