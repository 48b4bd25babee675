/*
 * Creates the privacy window on the application's dispatcher, or on the calling thread's
 * dispatcher when no Application exists; Invoke blocks until the window is constructed, so the
 * window is set before it is returned.
 */
using System.Windows;
using System.Windows.Threading;
using Tobii.Experience.Streaming.Domain.Actions;
using Tobii.Experience.Streaming.Actions.FoveatedPrivacy.UI;

namespace Tobii.Experience.Streaming.Actions.FoveatedPrivacy
{
    class FoveatedScreenFactory : IFoveatedScreenFactory
    {
        public IFoveatedScreen Create()
        {
            FoveatedPrivacyWindow window = null;
            (Application.Current?.Dispatcher ?? Dispatcher.CurrentDispatcher).Invoke(() =>
            {
                window = new FoveatedPrivacyWindow();
            });

            return window;
        }
    }
}
