/*
 * Declares the contract for driving a hardware accessory. The enums name the buttons, triggers,
 * LEDs, temperature units and battery readings that the IGibbonGaze methods take as selectors. The
 * interface reads and sets enable flags, LED intensity and power states, and reports CPU
 * temperature, raw battery values and version data. It also extends IAudioJackProvider. Two
 * exception types are declared for implementations to throw.
 */
using System;
using Briteza.CommonAccessories;
namespace Briteza.GibbonGazeAccessories
{
    public enum GibbonGazeTemperatureUnit
    {
        Celcius,
        Fahrenheit,
        Kelvin,
    }

    public enum GibbonGazeButton
    {
        Triangle,
        Square,
        VolumeDown,
        VolumeUp,
    }

    /// <summary>
    /// These members reuse the GibbonGazeButton names, so a button and its LED can be matched by
    /// name. Both volume LEDs are green.
    /// </summary>
    public enum GibbonGazeLed
    {
        /// <summary>
        /// Blue
        /// </summary>
        Triangle,

        /// <summary>
        /// Red
        /// </summary>
        Square,

        /// <summary>
        /// Green
        /// </summary>
        VolumeDown,

        /// <summary>
        /// Green
        /// </summary>
        VolumeUp,
    }

    public enum GibbonGazeTrigger
    {
        Switch1PowerOn,

        Switch2PowerOn,

        /// <summary>
        /// Desktop: Tracker powered when user is right in front of the display, 1 sec delay after removing,
        /// 900 ms delay between calls
        /// </summary>
        WakeOnGaze
    }

    /// <summary>
    /// The properties are get-only and set only by the constructor, so a value cannot change after
    /// it is built. A default instance has all four properties null.
    /// </summary>
    public struct GibbonGazeHardwareInfo
    {
        public GibbonGazeHardwareInfo(Version driverVersion, Version firmwareVersion,
            Version libraryVersion, string biosRevision)
        {
            DriverVersion = driverVersion;
            FirmwareVersion = firmwareVersion;
            BiosRevision = biosRevision;
            LibraryVersion = libraryVersion;
        }
        public Version DriverVersion { get; }
        public Version FirmwareVersion { get; }
        public Version LibraryVersion { get; }
        public string BiosRevision { get; }
    }

    /// <summary>
    /// This selects which reading GetBatteryInfo returns. Each reading comes back as a short in raw
    /// device units. For example, a Temperature reading of 2981 means 298.1 K.
    /// </summary>
    public enum GibbonGazeBatteryInfo
    {
        Temperature,
        Voltage,
        Current,
        AverageCurrent,
        RelativeStateOfCharge,
        AbsoluteStateOfCharge,
        RemainingCapacity,
        FullChargeCapacity,
        RunTimeToEmpty,
        AverageTimeToEmpty,
        AverageTimeToFull,
        ChargingCurrent,
        ChargingVolatge,
        BatteryStatus,
        Cycles,
        DesignCapacity,
        SpecificationInfo,
        SerialNumber
    }

    public interface IGibbonGaze : IAudioJackProvider
    {
        bool Initialize();

        void Uninitialize();

        bool IsButtonEnabled(GibbonGazeButton button);

        void SetButtonEnabled(GibbonGazeButton button, bool enabled);

        bool IsTriggerEnabled(GibbonGazeTrigger trigger);

        void SetTriggerEnabled(GibbonGazeTrigger trigger, bool enabled);

        float GetLedIntensity(GibbonGazeLed led);

        void SetLedIntensity(GibbonGazeLed led, float intensity);

        void AnimateLedIntensity(GibbonGazeLed led, float fromIntensity, float toIntensity,
            int durationMs);

        bool IsEyeTrackerPowered();

        bool IsFlashInitialized();

        void SetEyeTrackerPowered(bool powered);

        bool IsSecondaryDisplayPowered();

        void SetSecondaryDisplayPowered(bool powered);

        void SetFlashPowered(bool powered);

        float GetCpuTemperature(GibbonGazeTemperatureUnit unit);

        // temperature is in K * 10, voltage in mV, current in mA and so on, not detailed in the protocol specification
        short GetBatteryInfo(GibbonGazeBatteryInfo info);

        GibbonGazeHardwareInfo GetHardwareInfo();
    }

    /// <summary>
    /// The constructor takes no arguments, so Message carries the default text from Exception.
    /// </summary>
    public class NotInitializedExcepetion : Exception
    {
        public NotInitializedExcepetion()
        {
        }
    }

    public class FlashException : Exception
    {
        /// <summary>
        /// The caught error is passed to the base constructor, so it stays available as
        /// InnerException.
        /// </summary>
        public FlashException(string message, Exception e) : base(message, e)
        {
        }
    }
}
