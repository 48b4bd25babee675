/*
 * Screen for choosing an issue type. Its scan action publishes a screen-change message on the UI
 * thread, and the main conductor answers by building and activating a new scan page.
 */
using Caliburn.Micro;

namespace Tobii.EyeX.Troubleshoot.ViewModels
{
    internal class IssueTypeViewModel : Screen
    {
        /// <summary>
        /// When the conductor creates this screen from a screen-change message, it passes in its
        /// own aggregator.
        /// </summary>
        private readonly IEventAggregator _eventAggregator;

        public IssueTypeViewModel(IEventAggregator eventAggregator)
        {
            _eventAggregator = eventAggregator;
        }

        public void NotAccurateClick()
        {
            
        }

        public void NoEyeDetectedClick()
        {

        }

        public void ScanAndFixClick()
        {
            // The main view model opens its scan page for this type.
            _eventAggregator.PublishOnUIThread(new ChangeScreenMessage(typeof(ScanAndFixViewModel)));
        }
    }
}
