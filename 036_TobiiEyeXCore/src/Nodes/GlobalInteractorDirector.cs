/*
 * Keeps a list of interactor IDs that a subclass's predicate picks out, rebuilt from each
 * interactor collection that arrives, and raises OnSubscribersChanged after every rebuild. The
 * generic variant behaves the same but also drops disabled interactors. The Subscribers accessors
 * and each rebuild share one lock object, and Lock exposes that object so other code can
 * synchronize with updates.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Tobii.EyeX.Core.Nodes.Base;
using Tobii.EyeX.Framework;
using Tobii.EyeX.Common.Extensions;
using Tobii.Tech.NETCommon.ClrExtensions;

namespace Tobii.EyeX.Core.Nodes
{
    abstract class GlobalInteractorDirector : LeafNode<IEnumerable<IInteractor>>
    {
        public event EventHandler OnSubscribersChanged;

        public override void OnDataReceived(IEnumerable<IInteractor> data)
        {
            lock (_lock)
            {
                // The array is replaced as a whole rather than edited, so a caller still holding
                // an earlier array is not affected. ToArray runs the query while the lock is held.
                _subscribers = data
                    .Where(InteractorIsOfInterest)
                    .Select(interactor => interactor.Id)
                    .ToArray();
            }

            // The event is raised after the lock is released, so handlers do not run while holding
            // it.
            OnSubscribersChanged.Raise(this, EventArgs.Empty);
        }

        public object Lock
        {
            get { return _lock; }
        }
        private readonly object _lock = new object();

        public string[] Subscribers
        {
            get { lock (_lock) { return _subscribers; } }
            set { lock (_lock) { _subscribers = value; } }
        }
        /// <summary>
        /// Before any data arrives, readers get an empty array rather than null.
        /// </summary>
        private string[] _subscribers = new string[] { };

        protected GlobalInteractorDirector()
        {
        }

        protected abstract bool InteractorIsOfInterest(IInteractor interactor);
    }

    abstract class GlobalInteractorDirector<T> : LeafNode<IEnumerable<IInteractor>, T>
    {
        public event EventHandler OnSubscribersChanged;

        public override void OnDataReceived1(IEnumerable<IInteractor> data)
        {
            lock (_lock)
            {
                _subscribers = data
                    .Where(InteractorIsOfInterest)
                    .Where(interactor => interactor.IsEnabled)
                    .Select(interactor => interactor.Id)
                    .ToArray();
            }

            OnSubscribersChanged.Raise(this, EventArgs.Empty);
        }

        public object Lock
        {
            get { return _lock; }
        }
        private readonly object _lock = new object();

        public string[] Subscribers
        {
            get { lock (_lock) { return _subscribers; } }
            set { lock (_lock) { _subscribers = value; } }
        }
        private string[] _subscribers = new string[] { };

        protected GlobalInteractorDirector()
        {
        }

        protected abstract bool InteractorIsOfInterest(IInteractor interactor);
    }
}
