/*
 * Adapts a licensing library view model to the application's IViewModel contract, so the
 * view-transition code can show and hide it like any other view. The constructor gives the
 * licensing window its title and turns the library's shutdown request into a ShutdownForced
 * transition raised through ViewTransitionRequested.
 */
using System;
using Tobii.GazeViewer.BlendViews;
using Blend = Tobii.GazeViewer.BlendViews.Blend;
using Tobii.GazeViewer.Common;
using Tobii.GazeViewer.Visualization.License;
using Tobii.Licensing.UI.ViewModel;

namespace Tobii.GazeViewer.Visualization.ViewModels
{
    public class LicensingViewModelWrapper : ViewModelBase, IViewModel
    {
        public event EventHandler<ViewTransitionRequestedEventArgs> ViewTransitionRequested;

        /// <summary>
        /// The empty accessors discard every subscription, so handlers attached here are never
        /// called.
        /// </summary>
        public event EventHandler ShowLicensingWindowRequested
        {
            add { }
            remove { }
        }

        public LicensingViewModelWrapper(LicensingViewModel viewModel)
        {
            ViewModel = viewModel;
            ViewModel.ProductDescription = Blend.WindowTitles.LicensingWindowTitle;
            ViewModel.ShutdownRequested += (sender, args) => OnViewTransitionRequested(ViewTransition.ShutdownForced);
        }

        private LicensingViewModel ViewModel { get; set; }

        #region IViewModel implementation

        public void Show()
        {
            ViewModel.Show();
        }

        public void Hide()
        {
            ViewModel.Hide();
        }

        /// <summary>
        /// Close only hides the wrapped view model, the same as Hide.
        /// </summary>
        public void Close()
        {
            ViewModel.Hide();
        }

        #endregion

        private void OnViewTransitionRequested(ViewTransition viewTransition)
        {
            // Copying the delegate to a local before the null check keeps a handler removed on
            // another thread between the check and the call from causing a null reference.
            var eventHandler = ViewTransitionRequested;
            if (eventHandler != null)
            {
                eventHandler(this, new ViewTransitionRequestedEventArgs(viewTransition));
            }
        }
    }
}
