/*
 * Raises an event carrying the new PowerModes value from Microsoft.Win32.
 */
using System;
using Microsoft.Win32;

namespace Tobii.EyeX.Interaction.Foundation.PowerManagementNativeMethods
{
    public interface IPowerModeWatcher
    {
        event EventHandler<PowerModes> PowerModeChanged;
    }
}
