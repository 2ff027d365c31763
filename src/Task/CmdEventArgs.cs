using System;

namespace Lib.Task
{
    /// <summary>
    /// The arguments of the command that raised the event.
    /// </summary>
    public class CmdEventArgs : EventArgs
    {
        public object Sender { get; }
        public object Args { get; }

        public CmdEventArgs(object sender, object args)
        {
            Sender = sender;
            Args = args;
        }
    }
}
