using System;
using Briteza.EyeTrackedWindowDetection.Core;
using Briteza.EyeTrackedWindowDetection.Core.RuleProcessing;
using System.Windows;
using System.Windows.Interop;

namespace Tobii.UpdateNotifier.EyeControl
{
    public static class EyeTrackedWindowUtility
    {
        /// <summary>
        /// One manager with no ignore rules is shared by every window this class marks.
        /// </summary>
        private static readonly EyeTrackedWindowManager EyeTrackedWindowManager =
            new EyeTrackedWindowManager(new IgnoreRule[0]);

        /// <summary>
        /// Sets a property on a window to indicate to eye trackable application to treat the window as eye trackable.
        /// </summary>
        /// <param name="window">The Window to set/unset the eye tracking flag.</param>
        /// <param name="enable">Set to true to indicate to eye trackable application to treat the window as eye trackable; set to false to remove indicator.</param>
        public static bool MarkAsEyeTracked(this Window window, bool enable)
        {
            var interopHelper = new WindowInteropHelper(window);
            var handle = interopHelper.Handle;
            // The handle stays zero until the window's HWND exists, so a call before Show or after
            // close reports failure without touching the manager.
            if (handle == IntPtr.Zero)
            {
                return false;
            }

            if (!enable)
            {
                return EyeTrackedWindowManager.UnsetEyeTrackedWindowFlag(handle);
            }

            return EyeTrackedWindowManager.SetEyeTrackedWindowFlag(handle);
        }
    }
}
