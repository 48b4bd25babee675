using System;
using Tobii.QuavaRia.Client.Services;
using Tobii.QuavaRia.Client.Utilities;
using Tobii.QuavaRia.Common.ServiceContracts;

namespace Tobii.QuavaRia.Client.Interaction
{
    /// <summary>
    /// The gaze the server reports: gaze points on the desktop, raw per-eye data and the tracked eye.
    /// </summary>
    public static class Gaze
    {
        private static bool _initialized;
        private static IInteractionManager _interactionManager;
        private static IEyeControlService _eyeControlService;

        /// <summary>
        /// Raised on a service thread for every gaze point, in desktop pixels.
        /// </summary>
        public static event EventHandler<GazeDataEventArgs> GazeData
        {
            add { InteractionManager.GazeData += value; }
            remove { InteractionManager.GazeData -= value; }
        }

        /// <summary>
        /// Raised on a service thread for every raw gaze sample.
        /// </summary>
        public static event EventHandler<RawGazeDataEventArgs> RawGazeData
        {
            add { InteractionManager.RawGazeData += value; }
            remove { InteractionManager.RawGazeData -= value; }
        }

        public static event EventHandler<TrackedEyeChangedEventArgs> TrackedEyeChanged
        {
            add { InteractionManager.TrackedEyeChanged += value; }
            remove { InteractionManager.TrackedEyeChanged -= value; }
        }

        public static GazePoint CurrentGazePoint
        {
            get { return GazePoint.Convert(EyeControlService.CurrentCoordinate); }
        }

        public static Eye TrackedEye
        {
            get { return EyeControlService.TrackedEye.ConvertEnumToEnum<Common.Data.Eye, Eye>(); }
        }

        private static IInteractionManager InteractionManager
        {
            get
            {
                if (!_initialized)
                {
                    throw new InvalidOperationException("Gaze has not been initialized or has been disposed.");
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
                    throw new InvalidOperationException("Gaze has not been initialized or has been disposed.");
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
}
