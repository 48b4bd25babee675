/*
 * Ring buffer with a fixed capacity that throws when full instead of growing or overwriting old
 * items. _head and _tail are running counters that are only ever incremented; each slot is the
 * counter modulo MaxSize.
 */
using System;

namespace Tobii.GazeViewer.TecSuiteInteraction.FixationFilters.BasicIvt
{
    public class FixedSizeQueue<T>
    {
        private readonly T[] _buffer;
        private int _head;
        private int _tail;

        public FixedSizeQueue(int size)
        {
            if (size <= 0)
            {
                throw new ArgumentException("Size cannot be zero or negative.");
            }
            MaxSize = size;
            _buffer = new T[MaxSize];
        }

        public int MaxSize { get; private set; }

        public int Count
        {
            // For example, with size 3, after four enqueues and two dequeues head is 4 and tail is
            // 2, so Count is 2. The next enqueue writes slot 4 % 3 = 1.
            get { return _head - _tail; }
        }

        public void Enqueue(T item)
        {
            if (Count == MaxSize)
            {
                throw new InvalidOperationException("Queue is already full.");
            }
            _buffer[_head++ % MaxSize] = item;
        }

        public T Dequeue()
        {
            if (Count == 0)
            {
                throw new InvalidOperationException("Queue is empty.");
            }
            return _buffer[_tail++ % MaxSize];
        }

        public T ElementAt(int position)
        {
            if (position >= Count)
            {
                throw new InvalidOperationException("Position greater than count.");
            }
            // Position 0 is the oldest item still queued.
            return _buffer[(_tail + position) % MaxSize];
        }
    }
}
