using System;

namespace Tobii.EyeX.Interaction.Modules.TouchPad.Behaviors.TouchSnappingSpecial
{
    /// <summary>
    /// Event that may contain a focused interactor that was just focused or lost focus.
    /// </summary>
    public class FocusedInteractorEventArgs : EventArgs
    {
        /// <summary>
        /// The interactor is fixed at construction; the setter is private.
        /// </summary>
        public FocusedInteractorEventArgs(SimpleInteractor interactor)
        {
            this.Interactor = interactor;
        }
        public SimpleInteractor Interactor { get; private set; }
    }
}
