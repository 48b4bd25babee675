using System;

namespace Tobii.Interaction
{
    /// <summary>
    /// Base class for all stream behaviors that sends stream data to the engine.
    /// </summary>
    /// <typeparam name="TData">Type of stream</typeparam>
    public class DataStreamBehaviorBase<TData> : IObservable<StreamData<TData>>, ISubscriberAwareObservable
    {
        private readonly SourceObservable<StreamData<TData>> _observable;

        protected internal DataStreamBehaviorBase()
        {
            // Each behaviour has its own observable, so subscribers of one stream see no other
            // stream.
            _observable = new SourceObservable<StreamData<TData>>();
        }

        /// <summary>
        /// Subscribe to stream data events.
        /// </summary>
        /// <param name="observer"></param>
        /// <returns></returns>
        public IDisposable Subscribe(IObserver<StreamData<TData>> observer)
        {
            return _observable.Subscribe(observer);
        }

        protected void NotifyObservers(string id, TData data)
        {
            // Each value is wrapped with the id of its source before it is passed on to
            // subscribers.
            _observable.NotifyObservers(StreamData<TData>.Create(id, data));
        }

        #region ISubscriberAwareObservable Members

        Action ISubscriberAwareObservable.HasSubscribersChanged
        {
            get
            {
                return HasSubscribersChanged;
            }
            set
            {
                HasSubscribersChanged = value;
            }
        }

        /// <summary>
        /// An event that is raised when the state of HasSubscribers has changed.
        /// </summary>
        protected internal Action HasSubscribersChanged
        {
            get
            {
                return _observable.HasSubscribersChanged;
            }
            set
            {
                // Assigning replaces any earlier callback; it is not added to it.
                _observable.HasSubscribersChanged = value;
            }
        }

        bool ISubscriberAwareObservable.HasSubscribers
        {
            get
            {
                return HasSubscribers;
            }
        }

        /// <summary>
        /// Gets a value indicating whether there are any active subscribers to this observable.
        /// </summary>
        protected internal bool HasSubscribers
        {
            get
            {
                return _observable.HasSubscribers;
            }
        }
        #endregion
    }
}
