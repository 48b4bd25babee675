/*
 * Exposes the static window-information helpers through an instance interface, so callers can
 * receive a substitute implementation.
 */
using System;

namespace Tobii.EyeX.Interaction.Core.Utils
{
    public class WindowInformation : IWindowInformation
    {
        public string GetClassName(IntPtr hWnd)
        {
            return WindowInformationUtils.GetClassName(hWnd);
        }

        public string GetWindowText(IntPtr hWnd)
        {
            return WindowInformationUtils.GetWindowText(hWnd);
        }
    }
}
