using System.Collections.Generic;

namespace Lib.Base
{
    /// <summary>
    /// Dictionary whose writes take SyncRoot; readers that need a consistent view lock it too.
    /// </summary>
    public class SyncDictionary<TKey, TValue>
    {
        private readonly Dictionary<TKey, TValue> _dic = new Dictionary<TKey, TValue>();

        public object SyncRoot { get; } = new object();

        public TValue this[TKey key]
        {
            get { lock (SyncRoot) { return _dic[key]; } }
            set { lock (SyncRoot) { _dic[key] = value; } }
        }

        public Dictionary<TKey, TValue>.ValueCollection Values => _dic.Values;
    }
}
