using System.Collections.Concurrent;

namespace Tobii.EyeX.Interaction.Core.Utils
{
    /// <summary>
    /// A value handed from one thread to another: Value set by the producer waits as pending until
    /// the consumer calls Invalidate, which makes the oldest pending value the current one.
    /// </summary>
    public sealed class Pending<T> where T : class
    {
        private readonly ConcurrentQueue<T> _pending = new ConcurrentQueue<T>();
        private T _current;

        public bool HasPending => !_pending.IsEmpty;

        public T Value
        {
            get { return _current; }
            set { _pending.Enqueue(value); }
        }

        public void Invalidate()
        {
            if (_pending.TryDequeue(out var next))
            {
                _current = next;
            }
        }
    }
}
