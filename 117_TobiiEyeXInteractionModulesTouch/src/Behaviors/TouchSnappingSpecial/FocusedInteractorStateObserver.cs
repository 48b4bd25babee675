using System;
using Tobii.Tech.NETCommon.Mathematics;
using Tobii.EyeX.Client;
using Tobii.EyeX.Client.Foundation.States;
using Tobii.EyeX.Interaction.Core;

namespace Tobii.EyeX.Interaction.Modules.TouchPad.Behaviors.TouchSnappingSpecial
{
    /// <summary>
    /// Observer tracking the engine state stream for "focused interactor" messages.
    /// </summary>
    public class FocusedInteractorStateObserver : EngineEventStateObserver
    {
        /// <summary>
        /// Only notifications on exactly this state path are handled; all other engine state
        /// changes are ignored.
        /// </summary>
        private const string FocusedInteractorChangedPath = "signal.focusedInteractor";

        /// <summary>
        /// Occurs when focus has changed, either when changed to another interactor,
        /// or when an interactor is lost without new focus.
        /// </summary>
        public event EventHandler<FocusedInteractorEventArgs> FocusedInteractorChanged;

        private FocusedInteractorEventArgs _lastFocusedInteractor;

        public FocusedInteractorStateObserver(IContext context)
            : base(context)
        {
        }

        /// <summary>
        /// Each matching notification replaces the last event args, so GetFocusedInteractor returns
        /// the interactor from the most recent notification.
        /// </summary>
        protected override void OnStateNotification(StateBag notification)
        {
            if (notification.StatePath == FocusedInteractorChangedPath)
            {
                // The notification's contents are not read; every change is reported as an
                // empty-bounds LookAndFreeze interactor.
                _lastFocusedInteractor = new FocusedInteractorEventArgs(
                    new SimpleInteractor(Rectangle.Empty, default(System.Windows.Thickness), FocusType.LookAndFreeze));

                // Handlers run synchronously on the thread that delivers the state notification.
                if (FocusedInteractorChanged != null)
                {
                    FocusedInteractorChanged(this, _lastFocusedInteractor);
                }
            }
        }

        public bool HasInteractorWithFocus()
        {
            return true;
        }
        /// <summary>
        /// Before any matching notification has arrived, _lastFocusedInteractor is null and this
        /// call throws.
        /// </summary>
        public IHighlightableInteractor GetFocusedInteractor()
        {
            return this._lastFocusedInteractor.Interactor;
        }

        public void ActivateInteractor(IHighlightableInteractor interactor)
        {
        }
    }
}
