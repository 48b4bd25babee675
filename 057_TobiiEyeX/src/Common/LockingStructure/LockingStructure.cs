using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;

namespace Tobii.EyeX.Common.LockingStructure
{
    /// <summary>
    /// Reader/writer locks on lock objects rather than on one resource: a lock waits while a conflicting
    /// (equal) lock is held and either of the two is a write lock. Read locks never wait for each other.
    /// </summary>
    public class LockingStructure<T> where T : class, ILockingStructureLockObject
    {
        private readonly List<T> _heldLocks = new List<T>();
        private long _lastKey;

        public ScopedLockingStructureLock<T> AquireReadLock(T lockObject)
        {
            return Aquire(lockObject, LockingStructureLockMode.Read);
        }

        public ScopedLockingStructureLock<T> AquireWriteLock(T lockObject)
        {
            return Aquire(lockObject, LockingStructureLockMode.Write);
        }

        private ScopedLockingStructureLock<T> Aquire(T lockObject, LockingStructureLockMode lockMode)
        {
            lock (_heldLocks)
            {
                lockObject.LockMode = lockMode;
                lockObject.Key = 0;
                while (_heldLocks.Any(held => (held.LockMode == LockingStructureLockMode.Write || lockMode == LockingStructureLockMode.Write) && held.Equals(lockObject)))
                {
                    Monitor.Wait(_heldLocks);
                }
                lockObject.Key = ++_lastKey;
                _heldLocks.Add(lockObject);
            }
            return new ScopedLockingStructureLock<T>(this, lockObject);
        }

        internal void Downgrade(T lockObject)
        {
            lock (_heldLocks)
            {
                lockObject.LockMode = LockingStructureLockMode.Read;
                Monitor.PulseAll(_heldLocks);
            }
        }

        internal void Release(T lockObject)
        {
            lock (_heldLocks)
            {
                // Equal by key: only this held lock is removed.
                _heldLocks.Remove(lockObject);
                Monitor.PulseAll(_heldLocks);
            }
        }
    }

    /// <summary>
    /// A held lock of a <see cref="LockingStructure{T}"/>; disposing it releases the lock.
    /// </summary>
    public sealed class ScopedLockingStructureLock<T> : IDisposable where T : class, ILockingStructureLockObject
    {
        private LockingStructure<T> _owner;

        internal ScopedLockingStructureLock(LockingStructure<T> owner, T lockObject)
        {
            _owner = owner;
            LockObject = lockObject;
        }

        public T LockObject { get; }

        /// <summary>
        /// Turns a held write lock into a read lock, letting waiting readers of the same objects in.
        /// </summary>
        public void DowngradeToReadLock()
        {
            _owner?.Downgrade(LockObject);
        }

        public void Dispose()
        {
            Interlocked.Exchange(ref _owner, null)?.Release(LockObject);
        }
    }
}
