/*
 * Defines managed mirrors of Windows power structures and a power-state enum so they can cross the
 * interop boundary with a field layout that matches native memory. The capabilities struct nests
 * the battery scale pair and the power-state enum. The broadcast header describes a setting-change
 * notification whose payload lies beyond the declared fields.
 */
using System;
using System.Runtime.InteropServices;

namespace Tobii.EyeX.Interaction.Core.PowerManagement
{
    [StructLayout(LayoutKind.Sequential)]
    public struct BATTERY_REPORTING_SCALE
    {
        public uint Granularity;
        public uint Capacity;
    }


    /// <summary>
    /// Fields are laid out in declaration order, and each Boolean is forced to one byte because the
    /// default Boolean marshalling uses four, which would shift every later offset.
    /// </summary>
    [StructLayout(LayoutKind.Sequential)]
    public struct SYSTEM_POWER_CAPABILITIES
    {
        [MarshalAs(UnmanagedType.U1)]
        public Boolean PowerButtonPresent;
        [MarshalAs(UnmanagedType.U1)]
        public Boolean SleepButtonPresent;
        [MarshalAs(UnmanagedType.U1)]
        public Boolean LidPresent;
        [MarshalAs(UnmanagedType.U1)]
        public Boolean SystemS1;
        [MarshalAs(UnmanagedType.U1)]
        public Boolean SystemS2;
        [MarshalAs(UnmanagedType.U1)]
        public Boolean SystemS3;
        [MarshalAs(UnmanagedType.U1)]
        public Boolean SystemS4;
        [MarshalAs(UnmanagedType.U1)]
        public Boolean SystemS5;
        [MarshalAs(UnmanagedType.U1)]
        public Boolean HiberFilePresent;
        [MarshalAs(UnmanagedType.U1)]
        public Boolean FullWake;
        [MarshalAs(UnmanagedType.U1)]
        public Boolean VideoDimPresent;
        [MarshalAs(UnmanagedType.U1)]
        public Boolean ApmPresent;
        [MarshalAs(UnmanagedType.U1)]
        public Boolean UpsPresent;
        [MarshalAs(UnmanagedType.U1)]
        public Boolean ThermalControl;
        [MarshalAs(UnmanagedType.U1)]
        public Boolean ProcessorThrottle;

        /// <summary>
        /// These two throttle values are plain bytes rather than flags, so they marshal without a
        /// conversion attribute.
        /// </summary>
        public Byte ProcessorMinThrottle;
        public Byte ProcessorMaxThrottle;
        [MarshalAs(UnmanagedType.U1)]
        public Boolean FastSystemS4;
        [MarshalAs(UnmanagedType.U1)]
        public Boolean Hiberboot;
        [MarshalAs(UnmanagedType.U1)]
        public Boolean WakeAlarmPresent;
        [MarshalAs(UnmanagedType.U1)]
        public Boolean AoAc;
        [MarshalAs(UnmanagedType.U1)]
        public Boolean DiskSpinDown;
        public Byte HiberFileType;
        [MarshalAs(UnmanagedType.U1)]
        public Boolean AoAcConnectivitySupported;
        /// <summary>
        /// Six inline reserved bytes keep the following battery fields at their native offsets.
        /// </summary>
        [MarshalAs(UnmanagedType.ByValArray, SizeConst = 6)]
        public Byte[] spare3;
        [MarshalAs(UnmanagedType.U1)]
        public Boolean SystemBatteriesPresent;
        [MarshalAs(UnmanagedType.U1)]
        public Boolean BatteriesAreShortTerm;
        /// <summary>
        /// Exactly three scale entries are marshalled inline, each a pair of 32-bit values.
        /// </summary>
        [MarshalAs(UnmanagedType.ByValArray, SizeConst = 3)]
        public BATTERY_REPORTING_SCALE[] BatteryScale;
        /// <summary>
        /// Each power-state field marshals as the enum's 32-bit integer.
        /// </summary>
        public SYSTEM_POWER_STATE AcOnLineWake;
        public SYSTEM_POWER_STATE SoftLidWake;
        public SYSTEM_POWER_STATE RtcWake;
        public SYSTEM_POWER_STATE MinDeviceWakeState; // minimum device wake state if system is in S1, S2, or S3
        public SYSTEM_POWER_STATE DefaultLowLatencyWake;  // system power state to enter for low latency wake
    }

    /// <summary>
    /// Only the header is declared; the setting's payload of DataLength bytes follows it in native
    /// memory and must be read from an offset past these fields.
    /// </summary>
    [StructLayout(LayoutKind.Sequential, Pack = 4)]
    public struct POWERBROADCAST_SETTING
    {
        public Guid PowerSetting;
        public Int32 DataLength;
    }

    /// <summary>
    /// Values rise from working through sleep depths to hibernate and shutdown, so a numeric
    /// comparison orders them by depth.
    /// </summary>
    public enum SYSTEM_POWER_STATE
    {
        PowerSystemUnspecified = 0,
        PowerSystemWorking = 1,
        PowerSystemSleeping1 = 2,
        PowerSystemSleeping2 = 3,
        PowerSystemSleeping3 = 4,
        PowerSystemHibernate = 5,
        PowerSystemShutdown = 6,
        PowerSystemMaximum = 7
    }

    /// <summary>
    /// No layout attribute is given, but C# structs default to sequential layout, so the three
    /// 32-bit counters come first and the single-byte CoolingMode comes last.
    /// </summary>
    public struct SYSTEM_POWER_INFORMATION
    {
        public UInt32 MaxIdlenessAllowed;
        public UInt32 Idleness;
        public UInt32 TimeRemaining;
        public byte CoolingMode;
    }
}
