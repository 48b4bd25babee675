/*
 * Base event data holding an interactor id, extended by gaze, pan and step arguments.
 */
using System;

namespace Tobii.Interaction
{
    public class BehaviorEventArgs : EventArgs
    {
        public BehaviorEventArgs(string interactorId)
        {
            this.InteractorId = interactorId;
        }

        public string InteractorId { get; private set; }
    }
}
