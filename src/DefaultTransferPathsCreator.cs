/*
 * Passes each transfer path through unchanged, so the base class's Create returns the same paths,
 * rebuilt and formatted into a new TransferPaths.
 */
using Lib.Log;
using System.Collections.Generic;
using System.Threading;

namespace Lib.Transfer
{
    public class DefaultTransferPathsCreator : TransferPathsCreatorBase
    {
        protected override List<TransferPath> GetTargetPaths(TransferPath path, CancellationToken token, LogWrapper log)
        {
            return new List<TransferPath>() { path };
        }

        public DefaultTransferPathsCreator(TransferPaths paths)
            : base(paths)
        {

        }
    }
}
