/*
 * Carries task exceptions as a read-only wrapper over the caller's list, so later changes to that
 * list stay visible through Exceptions.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;

namespace Lib.Transfer
{
    public class ExceptionsEventArgs : EventArgs
    {
        public ReadOnlyCollection<TaskException> Exceptions { get; }
        public ExceptionsEventArgs(IList<TaskException> exceptions)
        {
            Exceptions = new ReadOnlyCollection<TaskException>(exceptions);
        }
    }
}
