using System;
using Tobii.QuavaRia.Client.Services;
using Tobii.QuavaRia.Common.ServiceContracts;

namespace Tobii.QuavaRia.Client
{
    /// <summary>
    /// Whether the server controls Windows by gaze.
    /// </summary>
    public static class WindowsControl
    {
        private static bool _initialized;
        private static IInteractionManager _interactionManager;
        private static IEyeControlService _eyeControlService;

        public static event EventHandler<IsEnabledChangedEventArgs> IsEnabledChanged
        {
            add { InteractionManager.IsWindowsControlEnabledChanged += value; }
            remove { InteractionManager.IsWindowsControlEnabledChanged -= value; }
        }

        public static bool IsEnabled
        {
            get { return EyeControlService.IsWindowsControlEnabled; }
            set { EyeControlService.IsWindowsControlEnabled = value; }
        }

        private static IInteractionManager InteractionManager
        {
            get
            {
                if (!_initialized)
                {
                    throw new InvalidOperationException("WindowsControl has not been initialized or has been disposed.");
                }

                return _interactionManager;
            }
        }

        private static IEyeControlService EyeControlService
        {
            get
            {
                if (!_initialized)
                {
                    throw new InvalidOperationException("WindowsControl has not been initialized or has been disposed.");
                }

                return _eyeControlService;
            }
        }

        internal static void Init(IInteractionManager interactionManager, IEyeControlService eyeControlService)
        {
            if (interactionManager == null)
            {
                throw new ArgumentNullException("interactionManager");
            }

            if (eyeControlService == null)
            {
                throw new ArgumentNullException("eyeControlService");
            }

            _interactionManager = interactionManager;
            _eyeControlService = eyeControlService;
            _initialized = true;
        }

        internal static void Close()
        {
            _interactionManager = null;
            _eyeControlService = null;
            _initialized = false;
        }
    }

    public sealed class IsEnabledChangedEventArgs : EventArgs
    {
        public IsEnabledChangedEventArgs(bool isEnabled)
        {
            IsEnabled = isEnabled;
        }

        public bool IsEnabled { get; private set; }
    }
}
