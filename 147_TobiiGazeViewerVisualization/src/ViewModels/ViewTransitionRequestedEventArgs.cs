/*
 * Carries the single view transition that a view model requests through its
 * ViewTransitionRequested event.
 */
using System;

namespace Tobii.GazeViewer.Visualization.ViewModels
{
    public class ViewTransitionRequestedEventArgs : EventArgs
    {
        public ViewTransitionRequestedEventArgs(ViewTransition viewTransition)
        {
            ViewTransition = viewTransition;
        }

        public ViewTransition ViewTransition { get; private set; }
    }
}
