/*
 * Carries a generic list read-only to handlers; MergeTask receives the task group's faulted
 * transfer tasks this way.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;

namespace Lib.Transfer
{
    public class ListEventArgs<T> : EventArgs
    {
        public ReadOnlyCollection<T> Items { get; }
        public ListEventArgs(IList<T> items)
        {
            Items = new ReadOnlyCollection<T>(items);
        }
    }
}
