/*
 * Relays secure desktop changes from the Eye Assist client to the common SecureDesktopChanged
 * event, translating between the two args types that share a name. It subscribes to the client
 * events in the constructor and unsubscribes from them in Dispose.
 */
namespace Tobii.GazeSelection.EyeAssistInteraction.SecureDesktop
{
    using System;
    using Tobii.GazeSelection.Common.SecureDesktop;
    using ZalreRia.EyeAssist.Client.InteractionFrameworkClient;
    using ZalreRia.SharedComponents.Extensions;
    using ZalreRia.SharedComponents.Utilities;
    using SecureDesktopChangedEventArgs = Tobii.GazeSelection.Common.SecureDesktop.SecureDesktopChangedEventArgs;

    public class EyeAssistSecureDesktopWrapper : DisposableBase, ISecureDesktopWrapper
    {
        private readonly ISecureDesktopEvents _secureDesktopEvents;

        public event EventHandler<SecureDesktopChangedEventArgs> SecureDesktopChanged;

        public EyeAssistSecureDesktopWrapper(ISecureDesktopEvents secureDesktopEvents)
        {
            _secureDesktopEvents = secureDesktopEvents;

            _secureDesktopEvents.SecureDesktopChanged += OnSecureDesktopChanged;
        }

        protected override void Dispose(bool disposeManaged)
        {
            // The handler is detached only on managed disposal; until then the source keeps a
            // reference to this wrapper.
            if (disposeManaged && _secureDesktopEvents != null)
            {
                _secureDesktopEvents.SecureDesktopChanged -= OnSecureDesktopChanged;
            }
        }

        private void OnSecureDesktopChanged(object sender, ZalreRia.EyeAssist.Client.InteractionFrameworkClient.SecureDesktopChangedEventArgs secureDesktopActiveEventArgs)
        {
            // Only IsActive is copied into the common args, and the sender is passed on unchanged.
            SecureDesktopChanged.Raise(sender, new SecureDesktopChangedEventArgs(secureDesktopActiveEventArgs.IsActive));
        }
    }
}
