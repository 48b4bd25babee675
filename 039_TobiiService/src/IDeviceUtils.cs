using System;
using System.Diagnostics.CodeAnalysis;

namespace Tobii.Service
{
    /// <summary>
    /// Toggling device state needs administrator rights, and the filter is applied to every device
    /// path found while walking the device tree, so it should be narrow.
    /// </summary>
    [SuppressMessage("Microsoft.StyleCop.CSharp.OrderingRules", "SA1201:ElementsMustAppearInTheCorrectOrder", Justification = "<Pending>")]
    [SuppressMessage("Microsoft.StyleCop.CSharp.MaintainabilityRules", "SA1401:FieldsMustBePrivate", Justification = "<Pending>")]
    internal interface IDeviceUtils
    {
        /// <summary>
        /// Traverses Device Management Tree (CM_Get_Child, CM_GET_Sibling,CM_Get_Device_ID) and enables/disables all devices
        /// matching a filter delegate.
        /// </summary>
        /// <param name="filter">
        /// A function for specifying which devices should be enabled/disabled. The function gets a string with the device path, eg:
        /// \\?\USB#VID_2232&PID_1055#5&151fa7bf&0&15#{a5dcbf10-6530-11d2-901f-00c04fb951ed}
        /// as argument.
        /// </param>
        /// <param name="enable">Specifies if devices should be enabled (true) or disabled (false).</param>
        /// <returns>True if succeeded, otherwise false.</returns>
        bool ToggleDevice(Func<string, bool> filter, bool enable);
    }
}
