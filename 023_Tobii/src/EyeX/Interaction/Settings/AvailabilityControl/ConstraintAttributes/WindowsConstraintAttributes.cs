using System;

namespace Tobii.EyeX.Interaction.Settings.AvailabilityControl.ConstraintAttributes
{
    /// <summary>
    /// Holds while the Windows version lies in [WindowsMinVersion, WindowsMaxVersion]; None and
    /// Latest leave a side open.
    /// </summary>
    public sealed class WindowsVersionConstraintAttribute : ConstraintAttribute
    {
        public WindowsVersionEnum WindowsMinVersion { get; set; } = WindowsVersionEnum.None;

        public WindowsVersionEnum WindowsMaxVersion { get; set; } = WindowsVersionEnum.Latest;
    }

    /// <summary>
    /// Windows versions in release order.
    /// </summary>
    public enum WindowsVersionEnum
    {
        None,
        Windows7,
        Windows8,
        Win8_1,
        Win81_R2,
        Windows10,
        Windows10_v1809,
        Windows11,
        Latest,
        Win10 = Windows10
    }

    public enum WindowsVersionSupportedStatus
    {
        WindowsVersionSupported,
        WindowsVersionUnsupported
    }

    /// <summary>
    /// FalseValue applies on Windows builds above WindowsUpperReleaseConstraint.
    /// </summary>
    public sealed class WindowsReleaseConstraintAttribute : ConstraintAttribute
    {
        public int WindowsUpperReleaseConstraint { get; set; }
    }

    /// <summary>
    /// Holds while the Windows Hello state is one of the WindowsHelloStateFilter flags.
    /// </summary>
    public sealed class WindowsHelloConstraintAttribute : ConstraintAttribute
    {
        public WindowsHelloState WindowsHelloStateFilter { get; set; }
    }

    [Flags]
    public enum WindowsHelloState
    {
        NotSupported = 1,
        Setup = 1 << 1,
        SetupWithDismiss = 1 << 2
    }
}
