using System;
using Tobii.QuavaRia.Common.ServiceContracts;

namespace Tobii.QuavaRia.Client
{
    /// <summary>
    /// The static Licensing helper class. This class is used to perform
    /// all licensing operations.
    /// </summary>
    public class Licensing
    {
        /// <summary>
        /// This class has static state only. Init sets both fields, and every call goes through the
        /// accessor below.
        /// </summary>
        private static bool _initialized;
        private static IEyeControlService _eyeControlService;

        #region Properties
        /// <summary>
        /// Any call before Init or after Close throws InvalidOperationException.
        /// </summary>
        private static IEyeControlService EyeControlService
        {
            get
            {
                if (!_initialized)
                {
                    throw new InvalidOperationException("Licensing is not yet initialized or has been disposed.");
                }
                return _eyeControlService;
            }
        }

        /// <summary>
        /// Returns if the object is initialized or not
        /// </summary>
        public static bool IsInitialized
        {
            get { return _initialized; }
        }
        #endregion
        #region Public methods
        /// <summary>
        /// Opens the license manager GUI.
        /// </summary>
        /// <param name="showActivationKey">
        /// If this is true the GUI opens directly to the page in the license manager where
        /// it is possible to enter an new activation key. If false the start page is shown.
        /// </param>
        public static void OpenLicenseManager(bool showActivationKey)
        {
            // This forwards the flag to the service: true opens the activation-key page, false
            // opens the start page.
            EyeControlService.ShowLicenseManager(showActivationKey);
        }

        /// <summary>
        /// Brings the Tobii license manager window to the top of the window stack.
        /// </summary>
        public static void BringWindowToTop()
        {
            EyeControlService.BringWindowToTop();
        }
        #endregion
        #region Internal methods
        /// <summary>
        /// The argument is checked before any field is written, so a null argument leaves the
        /// earlier state unchanged.
        /// </summary>
        internal static void Init(IEyeControlService eyeControlService)
        {
            if (eyeControlService == null)
            {
                throw new ArgumentNullException("eyeControlService");
            }

            _eyeControlService = eyeControlService;
            _initialized = true;
        }
        /// <summary>
        /// Only the flag is cleared. That alone makes the accessor throw from here on.
        /// </summary>
        internal static void Close()
        {
            if (_initialized)
            {
                _initialized = false;
            }
        }
        #endregion
    }
}
