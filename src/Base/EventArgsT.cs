using System;

namespace Lib.Base
{
    /// <summary>
    /// Event arguments carrying one value.
    /// </summary>
    public class EventArgsT<T> : EventArgs
    {
        public T Value { get; }

        public EventArgsT(T value)
        {
            Value = value;
        }
    }
}
