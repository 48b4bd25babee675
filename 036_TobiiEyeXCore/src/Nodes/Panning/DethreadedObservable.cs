using System;
using System.Reactive.Concurrency;
using System.Reactive.Subjects;

namespace Tobii.EyeX.Core.Nodes.Panning
{
    /// <summary>
    /// Hands whatever it observes on to its observers from one thread of its own, in order, so
    /// the observers never run on the producer's thread or concurrently.
    /// </summary>
    internal sealed class DethreadedObservable<T> : IObserver<T>, IObservable<T>, IDisposable
    {
        private readonly EventLoopScheduler _scheduler = new EventLoopScheduler();
        private readonly Subject<T> _subject = new Subject<T>();

        public void OnNext(T value)
        {
            _scheduler.Schedule(() => _subject.OnNext(value));
        }

        public void OnError(Exception error)
        {
            _scheduler.Schedule(() => _subject.OnError(error));
        }

        public void OnCompleted()
        {
            _scheduler.Schedule(() => _subject.OnCompleted());
        }

        public IDisposable Subscribe(IObserver<T> observer)
        {
            return _subject.Subscribe(observer);
        }

        public void Dispose()
        {
            _scheduler.Dispose();
        }
    }
}
