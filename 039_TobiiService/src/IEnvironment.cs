/*
 * Abstracts special-folder lookup and three boolean configuration reads: whether to wait for the
 * EULA, whether the device is enabled by default, and whether to kill on disable.
 */
using System;
using System.Diagnostics.CodeAnalysis;

namespace Tobii.Service
{
    [SuppressMessage("Microsoft.StyleCop.CSharp.OrderingRules", "SA1204:StaticElementsMustAppearBeforeInstanceElements", Justification = "<Pending>")]
    internal interface IEnvironment
    {
        string GetFolderPath(Environment.SpecialFolder specialFolder);

        bool GetWaitForEulaConfiguration();

        bool GetDeviceDefaultEnabledConfiguration();

        bool GetKillOnDisableConfiguration();
    }
}
