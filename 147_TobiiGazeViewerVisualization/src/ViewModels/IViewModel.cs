/*
 * A view model that can be shown, hidden or closed, and that raises requests to change view or
 * show licensing.
 */
using System;

namespace Tobii.GazeViewer.Visualization.ViewModels
{
    public interface IViewModel
    {
        event EventHandler<ViewTransitionRequestedEventArgs> ViewTransitionRequested;
        event EventHandler ShowLicensingWindowRequested;

        void Show();
        void Hide();
        void Close();
    }
}
