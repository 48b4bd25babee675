/*
 * Wraps a behavior object as a data stream. The behavior is both the observable that delivers
 * StreamData<TData> and the IBehavior that the interactor snapshots, hashes and feeds events to,
 * and each IBehavior member here forwards to it. Handlers added through the Next event or
 * AddActionObserver are kept in an ObserverCollection subscribed to the behavior. The IsEnabled
 * switch subscribes or unsubscribes all of them at once without forgetting them. Subscribe hands
 * an observer straight to the behavior, so those subscribers are not stored in the collection and
 * IsEnabled does not affect them.
 */
using System;
using Tobii.Interaction.Framework;
using Tobii.Interaction.Model;

namespace Tobii.Interaction
{
    public class DataStreamBase<TBehavior, TData>
        : IDataStream<TData>, IBehavior
        where TBehavior : DataStreamBehaviorBase<TData>, IBehavior
    {
        protected TBehavior Behavior { get; private set; }
        /// <summary>
        /// Starts true, but the constructor always overwrites it with its enabled argument.
        /// </summary>
        private bool _isEnabled = true;

        private readonly ObserverCollection<StreamData<TData>> _observerCollection;
        
        protected internal DataStreamBase(TBehavior behavior, bool enabled)
        {
            Behavior = behavior;
            _isEnabled = enabled;
            // Built after _isEnabled is set. Actions registered while the stream is disabled are
            // stored with no live subscription until IsEnabled becomes true.
            _observerCollection = new ObserverCollection<StreamData<TData>>(behavior);
        }
        
        public bool IsEnabled
        {
            get { return _isEnabled; }
            set
            {
                // The early return matters because SubscribeAllActions replaces each stored
                // subscription without disposing it. Setting true twice would otherwise subscribe
                // every action a second time.
                if (value == _isEnabled)
                {
                    return;
                }
                _isEnabled = value;
                if (_isEnabled)
                {
                    _observerCollection.SubscribeAllActions();
                }
                else
                {
                    _observerCollection.ClearAllActionSubscriptions();
                }
            }
        }
        #region IDataStream

        public IDisposable Subscribe(IObserver<StreamData<TData>> observer)
        {
            return Behavior.Subscribe(observer);
        }

        public event EventHandler<StreamData<TData>> Next
        {
            add
            {
                // The stored action wraps the handler so that the sender passed on is this stream.
                // The handler itself is used as the key, so removing the same delegate from Next
                // finds this entry.
                _observerCollection.AddActionObserver(data => value(this, data), _isEnabled, value);
            }
            remove
            {
                _observerCollection.RemoveActionObserver(value);
            }
        }
        
        protected void AddActionObserver(Action<string, TData> action, object key = null)
        {
            // Unpacks StreamData into its interactor id and payload. With a null key, the
            // collection keys the entry by the wrapper lambda created here, which no caller holds;
            // the fluent stream methods use this form.
            _observerCollection.AddActionObserver(data => action(data.InteractorId, data.Data), _isEnabled, key);
        }

        #endregion

        #region IBehavior

        protected BehaviorType BehaviorType
        {
            get { return Behavior.BehaviorType; }
        }

        protected void PopulateSnapshotBehavior(Model.IBehavior targetBehavior)
        {
            Behavior.PopulateSnapshotBehavior(targetBehavior);
        }

        protected void HandleEvent(string interactorId, Model.IBehavior eventBehavior)
        {
            Behavior.HandleEvent(interactorId, eventBehavior);
        }

        #endregion

        #region Explicit IBehavior

        BehaviorType IBehavior.BehaviorType
        {
            get { return BehaviorType; }
        }

        void IBehavior.PopulateSnapshotBehavior(Model.IBehavior targetBehavior)
        {
            PopulateSnapshotBehavior(targetBehavior);
        }

        void IBehavior.HandleEvent(string interactorId, Model.IBehavior eventBehavior)
        {
            HandleEvent(interactorId, eventBehavior);
        }

        #endregion

        #region Explicit IChecksummable

        int IChecksummable.GetChecksum()
        {
            // The checksum comes from Behavior. It therefore reflects the behavior's own enabled
            // flag and parameters, not this stream's IsEnabled.
            return Behavior.GetChecksum();
        }

        #endregion
    }
}
