// Stand-in for the host program's cache: an entry is gone once timeToLive has passed since it was set.
using System;
using System.Collections.Generic;

namespace Finkit.ManicTime.Shared
{
    public class LruCache<TKey, TValue>
    {
        private readonly TimeSpan _TimeToLive;
        private readonly Dictionary<TKey, (TValue Value, DateTime Expires)> _Entries = new Dictionary<TKey, (TValue, DateTime)>();

        public LruCache(TimeSpan timeToLive)
        {
            this._TimeToLive = timeToLive;
        }

        public TValue this[TKey key]
        {
            set
            {
                lock (this._Entries)
                {
                    this._Entries[key] = (value, DateTime.UtcNow + this._TimeToLive);
                }
            }
        }

        public TValue GetValueOrDefault(TKey key)
        {
            lock (this._Entries)
            {
                if (this._Entries.TryGetValue(key, out var entry) && entry.Expires > DateTime.UtcNow)
                {
                    return entry.Value;
                }

                this._Entries.Remove(key);
                return default(TValue);
            }
        }
    }
}
