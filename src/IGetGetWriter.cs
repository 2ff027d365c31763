/*
 * Target factory; DoTransfer asks it for a new IGetWriter on each run.
 */
namespace Lib.Transfer
{
    public interface IGetGetWriter
    {
        IGetWriter GetGetWriteSteam();
    }
}
