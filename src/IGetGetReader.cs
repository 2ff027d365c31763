/*
 * Source factory; DoTransfer asks it for a new IGetReader on each run.
 */
namespace Lib.Transfer
{
    public interface IGetGetReader
    {
        IGetReader GetGetReadSteam();
    }
}
