/*
 * Wraps a BehaviorSubject so the latest pushed value can be read synchronously. OnNext, and the
 * Value setter through it, stores the value under a lock and then forwards it to the subject.
 * Subscribers get the current value on subscribing and each later one. Errors and completion go
 * straight to the subject and leave the stored value unchanged.
 */
using System;
using System.Reactive.Subjects;

namespace Tobii.EyeX.Common.Rx
{
    /// <summary>
    /// Wrapper around <see cref="BehaviorSubject{T}"/> that also exposes the most
    /// recently pushed value through <see cref="Value"/>.
    /// </summary>
    public class ValueSubject<T> : IObservable<T>, IObserver<T>
    {
        private readonly BehaviorSubject<T> _behaviourSubject;
        private readonly object _lock = new object();

        /// <summary>
        /// Read in the getter and written in OnNext, both under _lock.
        /// </summary>
        private T _currentValue;

        public ValueSubject(T value)
        {
            _behaviourSubject = new BehaviorSubject<T>(value);

            _currentValue = value;
        }

        public T Value
        {
            get
            {
                lock (this._lock)
                {
                    return this._currentValue;
                }
            }
            set
            {
                this.OnNext(value);
            }
        }
        
        public IDisposable Subscribe(IObserver<T> observer)
        {
            return _behaviourSubject.Subscribe(observer);
        }
        
        public void OnNext(T value)
        {
            lock (_lock)
            {   
                _currentValue = value;
            }

            // Sent after the lock is released, so subscriber callbacks run without holding it, and
            // Value can already show the new value before they are notified.
            _behaviourSubject.OnNext(value);
        }

        public void OnError(Exception error)
        {
            _behaviourSubject.OnError(error);

        }
        public void OnCompleted()
        {
            _behaviourSubject.OnCompleted();
        }
    }
}
