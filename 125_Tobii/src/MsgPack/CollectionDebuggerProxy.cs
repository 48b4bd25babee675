/*
 * Gives the debugger a flat view of any collection: the constructor keeps the collection, and each
 * read of Items copies its current elements into a new array, or yields null when none was given.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;

namespace MsgPack
{
    internal sealed class CollectionDebuggerProxy<T>
    {
        private readonly ICollection<T> _collection;

        [DebuggerBrowsable(DebuggerBrowsableState.RootHidden)]
        public T[] Items
        {
            get
            {
                if(_collection == null)
                {
                    return null;
                }

                var result = new T[_collection.Count];
                _collection.CopyTo(result, 0);
                return result;
            }
        }

        public CollectionDebuggerProxy(ICollection<T> target)
        {
            _collection = target;
        }
    }
}
