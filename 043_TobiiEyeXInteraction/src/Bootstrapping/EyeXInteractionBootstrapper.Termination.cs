using System.Threading;
using System.Threading.Tasks;
using Tobii.EyeX.Common;
using Tobii.Experience.Logging.Abstractions;

namespace Tobii.EyeX.Interaction.Bootstrapping
{
    public partial class EyeXInteractionBootstrapper
    {
        /// <summary>
        /// Shuts the application down on the UI thread once another process (the tray, the
        /// installer) signals the named terminate event.
        /// </summary>
        private void StartTaskForEventThatTerminateEyeXInteraction()
        {
            var terminateEvent = new EventWaitHandle(false, EventResetMode.AutoReset, EyeXInteractionConstants.TerminateEyeXInteraction);
            Task.Run(() =>
            {
                terminateEvent.WaitOne();
                this.LogInfo("Terminate event signalled, shutting down");
                Application.Dispatcher.Invoke(() => Application.Shutdown());
            });
        }
    }
}
