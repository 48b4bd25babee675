using System.Collections;
using System.Collections.Generic;

namespace Tobii.EyeX.Core.Nodes.InteractorSelection {
    /// <summary>
    /// Linked list with custom enumerator that allows to exclude items from future enumerations
    /// </summary>
    internal class ExcludingLinkedList<T> : IEnumerable<T> {
        /// <summary>
        /// Number of items in the list, excluding dummy items for head and tail
        /// </summary>
        protected int Count;

        /// <summary>
        /// List of dummy nodes for head and tail.
        /// The first and the last elements are dummy nodes that are not actually participating in the list,
        /// and are used as head and tail. 
        /// </summary>
        protected List<ExcludingLinkedListNode<T>> List;

        protected ExcludingLinkedList() {
        }

        /// <summary>
        /// Builds head, Count value nodes and tail in one array; list order follows the items, and
        /// an empty list links head straight to tail.
        /// </summary>
        public ExcludingLinkedList(IList<T> items) {
            Count = items.Count;
            List = new List<ExcludingLinkedListNode<T>>(Count + 2);
            List.Add(new ExcludingLinkedListNode<T> {
                IsIncluded = false
            });
            for (var i = 1; i < Count + 1; i++) {
                List.Add(new ExcludingLinkedListNode<T> {
                    Value = items[i - 1]
                });
                List[i].Previous = List[i - 1];
                List[i - 1].Next = List[i];
            }

            List.Add(new ExcludingLinkedListNode<T> {
                IsIncluded = false
            });
            List[Count].Next = List[Count + 1];
            List[Count + 1].Next = List[Count + 1];
        }

        /// <summary>
        /// Includes all nodes from the list for enumeration
        /// </summary>
        public void Reset() {
            var previousNode = List[0];
            // Previous of the tail is never set, so the node before the tail cannot update it when
            // excluded.
            for (int i = 1; i < Count + 1; i++) {
                var currentNode = List[i];
                currentNode.IsIncluded = true;
                currentNode.Previous = previousNode;
                previousNode.Next = currentNode;
                previousNode = currentNode;
            }

            List[Count].Next = List[Count + 1];
            List[Count + 1].Next = List[Count + 1];
        }

        public ExcludingLinkedListNode<T> GetFirst() {
            return List[0].Next;
        }

        /// <inheritdoc />
        public IEnumerator<T> GetEnumerator() {
            return new ExcludingLinkedListEnumerator<T>(this);
        }

        /// <inheritdoc />
        IEnumerator IEnumerable.GetEnumerator() {
            return GetEnumerator();
        }
    }

    internal class ExcludingLinkedListNode<T> {
        public ExcludingLinkedListNode<T> Previous;
        public ExcludingLinkedListNode<T> Next;
        public T Value;
        public bool IsIncluded = true;
    }

    /// <summary>
    /// Custom enumerator for <see cref="ExcludingLinkedList{T}"/>
    /// </summary>
    internal class ExcludingLinkedListEnumerator<T> : IEnumerator<T> {
        private readonly ExcludingLinkedList<T> _list;
        private ExcludingLinkedListNode<T> _currentNode;

        public ExcludingLinkedListEnumerator(ExcludingLinkedList<T> list) {
            _list = list;
            Reset();
        }

        /// <inheritdoc />
        public void Dispose() {
        } 

        /// <inheritdoc />
        public bool MoveNext() {
            // The first MoveNext moves to the node from GetFirst, so enumeration starts at the
            // first included item.
            _currentNode = _currentNode == null ? _list.GetFirst() : _currentNode.Next;
            return _currentNode.IsIncluded;
        }

        /// <inheritdoc />
        public void Reset() {
            _currentNode = null;
        }

        /// <inheritdoc />
        public T Current => _currentNode.Value;

        /// <inheritdoc />
        object IEnumerator.Current => Current;

        /// <summary>
        /// Excludes current element from this enumeration from all future enumerations over the list
        /// </summary>
        public void ExcludeCurrentFromFutureEnumerations() {
            // Remove current node from the list
            _currentNode.Previous.Next = _currentNode.Next;
            _currentNode.Next.Previous = _currentNode.Previous;
            _currentNode.IsIncluded = false;
        }
    }
}
