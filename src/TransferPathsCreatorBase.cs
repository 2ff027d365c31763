/*
 * Turns a configured TransferPaths into the concrete paths to transfer. Create runs on a
 * thread-pool task, asks the subclass to expand each configured path in order, and returns a new,
 * formatted TransferPaths built from all the results.
 */
using Lib.Log;
using System.Collections.Generic;
using System.Threading;
using System.Threading.Tasks;

namespace Lib.Transfer
{
    using Task = System.Threading.Tasks.Task;

    public abstract class TransferPathsCreatorBase
    {
        private readonly TransferPaths _paths;

        protected TransferPathsCreatorBase(TransferPaths paths)
        {
            this._paths = paths;
        }
        public Task<TransferPaths> Create(CancellationToken token, LogWrapper log)
        {
            return Task.Run(() =>
            {
                log.Info("FolderTransferPathsCreator Create, start.");
                log.Info(this._paths.ToString());
                List<TransferPath> newPaths = new List<TransferPath>();

                // A single failing expansion throws out of the task, so no partial result is
                // returned.
                this._paths.Paths.ForEach(i => newPaths.AddRange(this.GetTargetPaths(i, token, log)));
                var paths = new TransferPaths(newPaths).Format();
                log.Info("Create, end.");
                return paths;
            });
        }

        protected abstract List<TransferPath> GetTargetPaths(TransferPath path, CancellationToken token, LogWrapper log);
    }
}
