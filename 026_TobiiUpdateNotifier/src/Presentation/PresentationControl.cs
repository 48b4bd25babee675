using System.Windows.Controls;
using System.Windows.Media;
using Tobii.UpdateNotifier.UpdateProcess;

namespace Tobii.UpdateNotifier.Presentation
{
    /// <summary>
    /// One page of the main window: a step of the update process with its title, text and icon.
    /// </summary>
    public class PresentationControl : UserControl
    {
        protected readonly AutomaticUpdateProcess _updateProcess;

        public PresentationControl(string title, string infoText, ImageSource iconSource, AutomaticUpdateProcess updateProcess)
        {
            Title = title;
            InfoText = infoText;
            IconSource = iconSource;
            _updateProcess = updateProcess;
        }

        public string Title { get; private set; }

        public string InfoText { get; private set; }

        public ImageSource IconSource { get; private set; }

        /// <summary>
        /// Called when the user closes the window while this page is shown.
        /// </summary>
        public virtual void CancelActivated()
        {
        }
    }
}
