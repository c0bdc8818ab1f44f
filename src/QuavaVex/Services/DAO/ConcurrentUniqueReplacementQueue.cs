using System.Collections.Generic;

namespace QuavaVex.Services.DAO
{
    /// <summary>
    /// A thread-safe queue that keeps one pending value per key: enqueuing a key that waits
    /// replaces its value and keeps its place. Dequeue takes the oldest key, or default when empty.
    /// </summary>
    public class ConcurrentUniqueReplacementQueue<TKey, TValue>
    {
        private readonly LinkedList<TKey> _order = new LinkedList<TKey>();
        private readonly Dictionary<TKey, TValue> _values = new Dictionary<TKey, TValue>();

        public int Count
        {
            get
            {
                lock (_values)
                {
                    return _values.Count;
                }
            }
        }

        public void Enqueue(TKey key, TValue value)
        {
            lock (_values)
            {
                if (!_values.ContainsKey(key))
                {
                    _order.AddLast(key);
                }
                _values[key] = value;
            }
        }

        public TValue Dequeue()
        {
            lock (_values)
            {
                if (_order.Count == 0)
                {
                    return default;
                }
                TKey key = _order.First.Value;
                _order.RemoveFirst();
                TValue value = _values[key];
                _values.Remove(key);
                return value;
            }
        }

        public void Clear()
        {
            lock (_values)
            {
                _order.Clear();
                _values.Clear();
            }
        }
    }
}
