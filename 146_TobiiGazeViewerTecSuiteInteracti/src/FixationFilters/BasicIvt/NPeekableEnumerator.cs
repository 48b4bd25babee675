/*
 * Enumerator that wraps another enumerator and can look any number of items ahead. A
 * FixedSizeQueue holds the current item in slot 0 and the items read ahead after it. Peek(i) pulls
 * from the source until slot i exists, so Peek(0) is the current item and Peek(1) is the next.
 * Before the first MoveNext, slot 0 holds a default(T) placeholder, so MoveNext always discards
 * slot 0 and the first real item becomes current. When a requested index does not fit, the queue
 * doubles its size if resizing is allowed. The wrapped enumerator is owned and is disposed along
 * with this one.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using Tobii.GazeViewer.Common;

namespace Tobii.GazeViewer.TecSuiteInteraction.FixationFilters.BasicIvt
{
    public class NPeekableEnumerator<T> : IEnumerator<T>
    {
        private readonly IEnumerator<T> _list;
        private readonly bool _allowResize;
        private FixedSizeQueue<T> _queue;
        private bool _hasStarted;

        public NPeekableEnumerator(IEnumerable<T> list, int initialPeekSize) : this(list.GetEnumerator(), initialPeekSize)
        {

        }

        public NPeekableEnumerator(IEnumerator<T> list, int initialPeekSize) : this(list, initialPeekSize, true)
        {

        }

        public NPeekableEnumerator(IEnumerator<T> list, int initialPeekSize, bool allowResize)
        {
            _list = list;
            _allowResize = allowResize;
            InitializeQueue(initialPeekSize);
        }

        public T Current
        {
            get
            {
                if (!_hasStarted)
                {
                    throw new InvalidOperationException("Enumerator has no Current, MoveNext has not been called yet");
                }
                // MoveNext and Resize never remove the last queued item.
                if (!CanPeek(0))
                {
                    throw new InvalidOperationException("Enumerator has reached the end");
                }
                return _queue.ElementAt(0);
            }
        }

        object IEnumerator.Current
        {
            get { return Current; }
        }

        public void Dispose()
        {
            Dispose(true);
            GC.SuppressFinalize(this);
        }

        public bool MoveNext()
        {
            // Makes room for, and reads, one item past the current one.
            EnsurePeekSize(1);
            FillQueue(1);
            _hasStarted = true;

            // More than one item means a next item exists. Dropping slot 0 makes it current. At
            // the end, the queue is left unchanged and false is returned.
            if (_queue.Count > 1)
            {
                _queue.Dequeue();
                return true;
            }

            return false;
        }

        /// <summary>
        /// Items are copied oldest first, so slot 0 is still the current item. newSize + 1 must
        /// hold every queued item, or Enqueue throws.
        /// </summary>
        public void Resize(int newSize)
        {
            if (!_allowResize)
            {
                throw new InvalidOperationException("Resize is not allowed");
            }

            // As we won't be using the queue anymore, create a new one of the desired size (List<T> resize equivalent)
            var oldQueue = _queue;
            CreateQueue(newSize);

            // Pump in the data from the enumerator in the same position as it was in the previous queue
            while (oldQueue.Count > 0)
            {
                _queue.Enqueue(oldQueue.Dequeue());
            }
        }

        public void Reset()
        {
            _list.Reset();
            _hasStarted = false;
            // Puts the placeholder back, so the first MoveNext again reaches the first source
            // item.
            InitializeQueue(_queue.MaxSize);
        }

        /// <summary>
        /// Returns how far ahead it can see, up to index, reading from the source as needed. For
        /// example, with index 100 and 40 items left after the current one, Count is 41 and the
        /// result is 40.
        /// </summary>
        public int MaxPeek(int index)
        {
            EnsurePeekSize(index);
            FillQueue(index);

            return Math.Min(_queue.Count - 1, index);
        }

        /// <summary>
        /// Reading ahead may resize the queue and consume source items, even when the result is
        /// false.
        /// </summary>
        public bool CanPeek(int index)
        {
            return MaxPeek(index) == index;
        }

        /// <summary>
        /// If the source ends before index, ElementAt throws InvalidOperationException.
        /// </summary>
        public T Peek(int index)
        {
            EnsurePeekSize(index);
            FillQueue(index);
            return _queue.ElementAt(index);
        }

        public bool HasNext()
        {
            return CanPeek(1);
        }

        public T PeekNext()
        {
            return Peek(1);
        }

        protected virtual void Dispose(bool disposing)
        {
            if (disposing)
            {
                _list.Dispose();
            }
        }

        private void InitializeQueue(int queueSize)
        {
            CreateQueue(queueSize);
            // We need at least one space for the sample currently under our iterator. it Will never go away until we read next item and only contain the default value from start
            _queue.Enqueue(default(T));
        }

        private void CreateQueue(int newQueueSize)
        {
            // The extra slot holds the current item, so a peek size of n allows indices 0 to n.
            _queue = new FixedSizeQueue<T>(newQueueSize + 1);
        }

        private void FillQueue(int fillToPeekableIndex)
        {
            if (fillToPeekableIndex >= _queue.MaxSize)
            {
                throw new ArgumentException("Can't queue more than {0} items".FormatCurrentCulture(_queue.MaxSize));
            }
            // Stops once slot fillToPeekableIndex exists or the source has no more items.
            while (_queue.Count < fillToPeekableIndex + 1 && _list.MoveNext())
            {
                _queue.Enqueue(_list.Current);
            }
        }

        private void EnsurePeekSize(int value)
        {
            // For example, a capacity of 3 and a Peek(3) call give Resize(6), which makes a
            // capacity of 7.
            if (_queue.MaxSize <= value)
            {
                Resize(value * 2);
            }
        }

    }
}
