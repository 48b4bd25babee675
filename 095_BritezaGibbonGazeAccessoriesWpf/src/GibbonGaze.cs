/*
 * Exposes the device hardware through the native Susi library: touchpad buttons, power-on and wake
 * triggers, eye-tracker and secondary-display power, button LEDs, CPU temperature, battery words
 * read over SMBus, version data and the audio jack. It also holds a camera flash taken from a
 * factory. Initialize must succeed first, because the guarded members throw
 * NotInitializedExcepetion until it does. Every Susi call apart from library setup and teardown
 * runs under _animationLock, so direct calls and the animation timer never reach the library at
 * the same time. LED fades live in _ledAnimations, one per LED, and a System.Threading.Timer
 * created on demand steps them every 25 ms.
 */
using System;
using System.Linq;
using System.Text;
using System.Threading;
using System.Collections.Concurrent;
using System.Collections.Generic;
using Briteza.CommonAccessories;
using Briteza.GibbonGazeAccessories.Wpf.Flash;
using Briteza.GibbonGazeAccessories.Wpf.SusiSupport;

namespace Briteza.GibbonGazeAccessories.Wpf
{
    public class GibbonGaze :
        IGibbonGaze,
        IAudioJackProvider
    {
        #region Susi definitions

        /// <summary>
        /// Only Success is named. Every native result is compared against it, so any other code
        /// counts as failure.
        /// </summary>
        private enum SusiStatus : uint
        {
            Success = 0x00000000,
        }

        /// <summary>
        /// These ids are passed as uint to SusiComponentGetCtrl and SusiComponentSetCtrl. Triggers,
        /// eye tracker, secondary display and audio jack all go through IsComponentEnabled and
        /// SetComponentEnabled.
        /// </summary>
        private enum SusiComponent
        {
            SwitchInput1 = 1,
            SwitchInput2 = 2,
            WakeOnGaze = 6,
            EyeTracker = 7,
            SecondaryDisplay = 8,
            AudioJack = 13, // Ear Phone
        }
        private enum SusiButton
        {
            Triangle = 0,
            Square = 1,
            VolumeDown = 2,
            VolumeUp = 3,
        }

        /// <summary>
        /// These values are the LED ids given to SusiLedGetIntensity and SusiLedSetIntensity,
        /// reached from GibbonGazeLed through GibbonGazeToSusiLed.
        /// </summary>
        public enum SusiLed
        {
            Triangle = 12,
            Square = 11,
            VolumeDown = 10,
            VolumeUp = 9,
        }

        /// <summary>
        /// Each value is cast to byte and sent as the SMBus command in GetBatteryInfo.
        /// </summary>
        public enum SusiBatteryInfo
        {
            Temperature = 8,
            Voltage = 9,
            Current = 10,
            AverageCurrent = 11,
            RelativeStateOfCharge = 13,
            AbsoluteStateOfCharge = 14,
            RemainingCapacity = 15,
            FullChargeCapacity = 16,
            RunTimeToEmpty = 17,
            AverageTimeToEmpty = 18,
            AverageTimeToFull = 19,
            ChargingCurrent = 20,
            ChargingVolatge = 21,
            BatteryStatus = 22,
            Cycles = 23,
            DesignCapacity = 24,
            SpecificationInfo = 26,
            SerialNumber = 28,
        }
        #endregion

        #region Class constants

        /// <summary>
        /// The touchpad and button ids are combined in GetTouchPadId and GetButtonId. The other ids
        /// select values read through SusiBoardGetValue, SusiBoardGetStringA or SusiSMBReadWord.
        /// </summary>
        private const uint TouchPad1Id = 16;
        private const uint TouchPad2Id = 32;
        private const uint TouchPadButton1Id = 1;
        private const uint TouchPadButton2Id = 2;
        private const uint CpuTempId = 131072;
        private const uint SmBusId = 1;
        private const byte SmBusAddress = 22;
        private const uint DriverVersionId = 65536;
        private const uint LibraryVersionId = 65537;
        private const uint FirmwareVersionId = 65538;
        private const uint BiosVersionId = 4;

        #endregion

        /// <summary>
        /// True only between a successful Initialize and the next Uninitialize; the guarded members
        /// throw while it is false.
        /// </summary>
        private bool _initialized;
        /// <summary>
        /// Non-null exactly while animations are being stepped. It is created and cleared only
        /// under _animationLock, and the timer callback treats null as stopped.
        /// </summary>
        private Timer _animationTimer;

        private readonly IGibbonGazeFlash _flash;

        /// <summary>
        /// Holds at most one animation per LED. A new animation for the same LED replaces the old
        /// one, and SetLedIntensity removes it.
        /// </summary>
        private readonly ConcurrentDictionary<GibbonGazeLed, LedIntensityAnimation> _ledAnimations =
            new ConcurrentDictionary<GibbonGazeLed, LedIntensityAnimation>();

        /// <summary>
        /// Serializes Susi calls and changes to the animation state. It is taken re-entrantly, for
        /// example when StopAnimations or SetIntensityCallback run inside a method that already
        /// holds it, which Monitor allows on the same thread.
        /// </summary>
        private readonly object _animationLock = new object();

        /// <summary>
        /// Uses the registry-based factory, so construction can throw FlashException when camera
        /// access is allowed but the flash fails to start.
        /// </summary>
        public GibbonGaze()
            : this(new GibbonGazeFlashFactory())
        {
        }

        public GibbonGaze(IGibbonGazeFlashFactory flashFactory)
        {
            // The flash is created once here and reused by IsFlashInitialized and SetFlashPowered.
            _flash = flashFactory.Create();
        }

        #region IGibbonGaze

        /// <summary>
        /// A repeat call returns true without calling the library again. Any exception, such as
        /// Susi4.dll failing to load, yields false instead of propagating.
        /// </summary>
        public bool Initialize()
        {
            if (_initialized)
                return true;

            try
            {
                var status = (SusiStatus)SusiWrapper.SusiLibInitialize();
                _initialized = (status == SusiStatus.Success);
                return _initialized;
            }

            catch (Exception)
            {
                _initialized = false;
                return _initialized;
            }
        }

        /// <summary>
        /// The flag is cleared first, so every guarded member throws from here on even if teardown
        /// fails. Animations are stopped before the library is released so the timer stops writing
        /// LEDs. Exceptions are swallowed.
        /// </summary>
        public void Uninitialize()
        {
            if (!_initialized)
                return;

            _initialized = false;

            try
            {
                StopAnimations();
                SusiWrapper.SusiLibUninitialize();
            }

            catch (Exception)
            {
            }
        }

        /// <summary>
        /// The button is mapped through SusiButton to a touchpad id and a button id. A failed read
        /// returns false, and only a control value of exactly 1 counts as enabled.
        /// </summary>
        public bool IsButtonEnabled(GibbonGazeButton button)
        {
            if (!_initialized)
                throw new NotInitializedExcepetion();

            var touchPadId = GetTouchPadId(GibbonGazeToSusiButton(button));
            var buttonId = GetButtonId(GibbonGazeToSusiButton(button));

            var ctrl = 0u;

            lock (_animationLock)
            {
                var result = SusiWrapper.SusiTouchpadBtnGetCtrl(touchPadId, buttonId, ref ctrl);
                if (result != (uint)SusiStatus.Success)
                    return false;
            }

            return (ctrl == 1u);
        }

        public void SetButtonEnabled(GibbonGazeButton button, bool enabled)
        {
            if (!_initialized)
                throw new NotInitializedExcepetion();

            var touchPadId = GetTouchPadId(GibbonGazeToSusiButton(button));
            var buttonId = GetButtonId(GibbonGazeToSusiButton(button));

            lock (_animationLock)
            {
                SusiWrapper.SusiTouchpadBtnSetCtrl(touchPadId, buttonId, (uint)(enabled? 1 : 0));
            }
        }

        public bool IsTriggerEnabled(GibbonGazeTrigger trigger)
        {
            return IsComponentEnabled(GibbonGazeTriggerToSusiComponent(trigger));
        }

        public void SetTriggerEnabled(GibbonGazeTrigger trigger, bool enabled)
        {
            SetComponentEnabled(GibbonGazeTriggerToSusiComponent(trigger), enabled);
        }

        /// <summary>
        /// The library reports intensity as a percentage, and a successful read becomes a fraction,
        /// e.g. 40 → 0.4.
        /// </summary>
        public float GetLedIntensity(GibbonGazeLed led)
        {
            if (!_initialized)
                throw new NotInitializedExcepetion();

            var intensityRaw = 0u;

            lock (_animationLock)
            {
                var result = SusiWrapper.SusiLedGetIntensity((uint)GibbonGazeToSusiLed(led), ref intensityRaw);
                if (result != (uint)SusiStatus.Success)
                    return intensityRaw;
            }

            return intensityRaw / 100f;
        }

        /// <summary>
        /// The float is scaled to a percentage and clamped, e.g. 0.37 → 37 and 1.5 → 150 → 100.
        /// This LED's animation is removed under the lock before the write, so the timer cannot
        /// overwrite the new value. The timer stops once no animation remains.
        /// </summary>
        public void SetLedIntensity(GibbonGazeLed led, float intensity)
        {
            if (!_initialized)
                throw new NotInitializedExcepetion();

            var intensityRaw = Clamp((uint)(intensity * 100), 0, 100);

            lock (_animationLock)
            {
                _ledAnimations.TryRemove(led, out _);

                if (_ledAnimations.Count == 0)
                {
                    StopAnimations();
                }

                SusiWrapper.SusiLedSetIntensity((uint)GibbonGazeToSusiLed(led), intensityRaw);
            }
        }

        /// <summary>
        /// Replaces any running animation for this LED. The animation's constructor writes the
        /// starting value at once, and the timer, started with no delay if it is not already
        /// running, steps it every 25 ms.
        /// </summary>
        public void AnimateLedIntensity(GibbonGazeLed led, float fromIntensity, float toIntensity, int durationMs)
        {
            if (!_initialized)
                throw new NotInitializedExcepetion();

            lock (_animationLock)
            {
                _ledAnimations[led] = new LedIntensityAnimation(led, fromIntensity, toIntensity, durationMs, SetIntensityCallback);

                if (_animationTimer == null)
                {
                    _animationTimer = new Timer(AnimationTimerCallback, null, 0, 25);
                }
            }
        }

        public bool IsEyeTrackerPowered()
        {
            return IsComponentEnabled(SusiComponent.EyeTracker);
        }

        /// <summary>
        /// Reports the flash's own state, so it needs no Initialize call.
        /// </summary>
        public bool IsFlashInitialized()
        {
            return _flash.Initialized;
        }

        public void SetEyeTrackerPowered(bool powered)
        {
            SetComponentEnabled(SusiComponent.EyeTracker, powered);
        }

        public bool IsSecondaryDisplayPowered()
        {
            return IsComponentEnabled(SusiComponent.SecondaryDisplay);
        }

        public void SetSecondaryDisplayPowered(bool powered)
        {
            SetComponentEnabled(SusiComponent.SecondaryDisplay, powered);
        }

        /// <summary>
        /// Goes straight to the flash without the Initialize check or the lock. The no-op flash
        /// ignores the call, and the hardware flash may throw FlashException.
        /// </summary>
        public void SetFlashPowered(bool powered)
        {
            if (powered)
                _flash.TurnOn();
            else
                _flash.TurnOff();
        }

        /// <summary>
        /// The raw reading is treated as tenths of a kelvin and truncated to whole kelvins: 3231 →
        /// 323 K → 49.85 °C or 121.73 °F. A failed read returns 0 in any unit.
        /// </summary>
        public float GetCpuTemperature(GibbonGazeTemperatureUnit unit)
        {
            if (!_initialized)
                throw new NotInitializedExcepetion();

            var temp = 0u;
            lock (_animationLock)
            {
                var result = SusiWrapper.SusiBoardGetValue(CpuTempId, ref temp);
                if (result != (uint)SusiStatus.Success)
                    return 0f;
            }

            var tempInt = (int)(temp / 10);

            switch (unit)
            {
                case GibbonGazeTemperatureUnit.Celcius:
                    return tempInt - 273.15f;

                case GibbonGazeTemperatureUnit.Fahrenheit:
                    return tempInt * 1.8f - 459.67f;

                case GibbonGazeTemperatureUnit.Kelvin:
                    return tempInt;

                default:
                    throw new ArgumentOutOfRangeException(nameof(unit), unit, null);
            }
        }

        /// <summary>
        /// Reads a 16-bit word from SmBusAddress on SmBusId, using the SusiBatteryInfo value as the
        /// command. The unsigned word is reinterpreted as signed, so 0xFFFF gives -1. A failed read
        /// returns 0.
        /// </summary>
        public short GetBatteryInfo(GibbonGazeBatteryInfo info)
        {
            if (!_initialized)
                throw new NotInitializedExcepetion();

            ushort recv = 0;
            var cmd = (byte)BatteryInfoToSusiBatteryInfo(info);

            lock (_animationLock)
            {
                if (SusiWrapper.SusiSMBReadWord(SmBusId, SmBusAddress, cmd, ref recv) != (uint) SusiStatus.Success)
                    return 0;
            }

            return (short) recv;
        }

        /// <summary>
        /// Each version id yields a packed uint with the major number in the top byte, the minor in
        /// the next byte and the build in the low 16 bits, e.g. 0x0102000A → 1.2.10. The BIOS
        /// string is read into a 256-character buffer whose size is passed by reference.
        /// </summary>
        public GibbonGazeHardwareInfo GetHardwareInfo()
        {
            if (!_initialized)
                throw new NotInitializedExcepetion();

            var value = 0u;
            var stringSize = 256u;
            var stringValue = new StringBuilder((int)stringSize);

            lock (_animationLock)
            {
                SusiWrapper.SusiBoardGetValue(DriverVersionId, ref value);
                var driverVersion = new Version((int)value >> 24, (int)(value >> 16) & 0xFF, (int)value & 0xFFFF);

                SusiWrapper.SusiBoardGetValue(LibraryVersionId, ref value);
                var libraryVersion = new Version((int)value >> 24, (int)(value >> 16) & 0xFF, (int)value & 0xFFFF);

                SusiWrapper.SusiBoardGetValue(FirmwareVersionId, ref value);
                var firmwareVersion = new Version((int)value >> 24, (int)(value >> 16) & 0xFF, (int)value & 0xFFFF);

                SusiWrapper.SusiBoardGetStringA(BiosVersionId, stringValue, ref stringSize);

                return new GibbonGazeHardwareInfo(driverVersion, firmwareVersion, libraryVersion, stringValue.ToString());
            }
        }

        #endregion


        #region Private Methods

        /// <summary>
        /// A failed read counts as disabled, and only a control value of exactly 1 counts as
        /// enabled.
        /// </summary>
        private bool IsComponentEnabled(SusiComponent component)
        {
            if (!_initialized)
                throw new NotInitializedExcepetion();

            var status = 0u;

            lock (_animationLock)
            {
                var result = SusiWrapper.SusiComponentGetCtrl((uint)component, ref status);
                if (result != (uint)SusiStatus.Success)
                    return false;
            }

            return (status == 1u);
        }

        /// <summary>
        /// Writes 1 to enable and 0 to disable, under the same lock as all other Susi calls.
        /// </summary>
        private void SetComponentEnabled(SusiComponent component, bool enabled)
        {
            if (!_initialized)
                throw new NotInitializedExcepetion();

            lock (_animationLock)
            {
                SusiWrapper.SusiComponentSetCtrl((uint)component, (uint)(enabled ? 1 : 0));
            }
        }

        /// <summary>
        /// Runs on a thread-pool thread every 25 ms. The null check covers a tick that was already
        /// queued when StopAnimations disposed the timer, because disposing does not cancel such a
        /// tick. Ended LEDs are collected during the loop and removed after it.
        /// </summary>
        private void AnimationTimerCallback(object state)
        {
            lock (_animationLock)
            {
                if (_animationTimer == null)
                    return;

                var endedAnimations = new List<GibbonGazeLed>();
                foreach (var animation in _ledAnimations.Values)
                {
                    animation.Update();

                    if (animation.Finished)
                    {
                        endedAnimations.Add(animation.Led);
                    }
                }

                foreach (var led in endedAnimations)
                {
                    _ledAnimations.TryRemove(led, out _);
                }

                if (_ledAnimations.Count == 0)
                {
                    StopAnimations();
                }
            }
        }

        /// <summary>
        /// Clears every animation, not just finished ones. The field is set to null before the old
        /// timer is disposed, so any tick that still runs sees null and returns.
        /// </summary>
        private void StopAnimations()
        {
            lock (_animationLock)
            {
                _ledAnimations.Clear();
                var animationTimer = _animationTimer;
                _animationTimer = null;
                animationTimer?.Dispose();
            }
        }

        /// <summary>
        /// This is the hook given to each LedIntensityAnimation. It takes the lock because it runs
        /// both on the caller's thread inside AnimateLedIntensity and on the timer thread.
        /// </summary>
        private void SetIntensityCallback(uint ledId, uint intensity)
        {
            lock (_animationLock)
            {
                SusiWrapper.SusiLedSetIntensity(ledId, intensity);
            }
        }

        /// <summary>
        /// Triangle and Square are on TouchPad2Id, and the volume buttons are on TouchPad1Id.
        /// </summary>
        private static uint GetTouchPadId(SusiButton button)
        {
            switch (button)
            {
                case SusiButton.Triangle:
                    return TouchPad2Id;
                case SusiButton.Square:
                    return TouchPad2Id;
                case SusiButton.VolumeDown:
                    return TouchPad1Id;
                case SusiButton.VolumeUp:
                    return TouchPad1Id;
                default:
                    throw new ArgumentOutOfRangeException(nameof(button), button, null);
            }
        }

        /// <summary>
        /// Within a touchpad, Square and VolumeUp are button 1, and Triangle and VolumeDown are
        /// button 2.
        /// </summary>
        private static uint GetButtonId(SusiButton button)
        {
            switch (button)
            {
                case SusiButton.Triangle:
                    return TouchPadButton2Id;
                case SusiButton.Square:
                    return TouchPadButton1Id;
                case SusiButton.VolumeDown:
                    return TouchPadButton2Id;
                case SusiButton.VolumeUp:
                    return TouchPadButton1Id;
                default:
                    throw new ArgumentOutOfRangeException(nameof(button), button, null);
            }
        }

        /// <summary>
        /// An unmapped value throws ArgumentOutOfRangeException, as in the other mapping methods.
        /// </summary>
        private static SusiLed GibbonGazeToSusiLed(GibbonGazeLed led)
        {
            switch (led)
            {
                case GibbonGazeLed.Triangle:
                    return SusiLed.Triangle;
                case GibbonGazeLed.Square:
                    return SusiLed.Square;
                case GibbonGazeLed.VolumeDown:
                    return SusiLed.VolumeDown;
                case GibbonGazeLed.VolumeUp:
                    return SusiLed.VolumeUp;
                default:
                    throw new ArgumentOutOfRangeException(nameof(led), led, null);
            }
        }

        /// <summary>
        /// Only the three power-on and wake triggers map to components; any other trigger throws.
        /// </summary>
        private static SusiComponent GibbonGazeTriggerToSusiComponent(GibbonGazeTrigger trigger)
        {
            switch (trigger)
            {
                case GibbonGazeTrigger.Switch1PowerOn:
                    return SusiComponent.SwitchInput1;
                case GibbonGazeTrigger.Switch2PowerOn:
                    return SusiComponent.SwitchInput2;
                case GibbonGazeTrigger.WakeOnGaze:
                    return SusiComponent.WakeOnGaze;
                default:
                    throw new ArgumentOutOfRangeException(nameof(trigger), trigger, null);
            }
        }

        private static SusiButton GibbonGazeToSusiButton(GibbonGazeButton button)
        {
            switch (button)
            {
                case GibbonGazeButton.Triangle:
                    return SusiButton.Triangle;
                case GibbonGazeButton.Square:
                    return SusiButton.Square;
                case GibbonGazeButton.VolumeDown:
                    return SusiButton.VolumeDown;
                case GibbonGazeButton.VolumeUp:
                    return SusiButton.VolumeUp;
                default:
                    throw new ArgumentOutOfRangeException(nameof(button), button, null);
            }
        }

        /// <summary>
        /// Maps each name one to one, and the result becomes the SMBus command byte.
        /// </summary>
        private static SusiBatteryInfo BatteryInfoToSusiBatteryInfo(GibbonGazeBatteryInfo info)
        {
            switch (info)
            {
                case GibbonGazeBatteryInfo.Temperature:
                    return SusiBatteryInfo.Temperature;
                case GibbonGazeBatteryInfo.Voltage:
                    return SusiBatteryInfo.Voltage;
                case GibbonGazeBatteryInfo.Current:
                    return SusiBatteryInfo.Current;
                case GibbonGazeBatteryInfo.AverageCurrent:
                    return SusiBatteryInfo.AverageCurrent;
                case GibbonGazeBatteryInfo.RelativeStateOfCharge:
                    return SusiBatteryInfo.RelativeStateOfCharge;
                case GibbonGazeBatteryInfo.AbsoluteStateOfCharge:
                    return SusiBatteryInfo.AbsoluteStateOfCharge;
                case GibbonGazeBatteryInfo.RemainingCapacity:
                    return SusiBatteryInfo.RemainingCapacity;
                case GibbonGazeBatteryInfo.FullChargeCapacity:
                    return SusiBatteryInfo.FullChargeCapacity;
                case GibbonGazeBatteryInfo.RunTimeToEmpty:
                    return SusiBatteryInfo.RunTimeToEmpty;
                case GibbonGazeBatteryInfo.AverageTimeToEmpty:
                    return SusiBatteryInfo.AverageTimeToEmpty;
                case GibbonGazeBatteryInfo.AverageTimeToFull:
                    return SusiBatteryInfo.AverageTimeToFull;
                case GibbonGazeBatteryInfo.ChargingCurrent:
                    return SusiBatteryInfo.ChargingCurrent;
                case GibbonGazeBatteryInfo.ChargingVolatge:
                    return SusiBatteryInfo.ChargingVolatge;
                case GibbonGazeBatteryInfo.BatteryStatus:
                    return SusiBatteryInfo.BatteryStatus;
                case GibbonGazeBatteryInfo.Cycles:
                    return SusiBatteryInfo.Cycles;
                case GibbonGazeBatteryInfo.DesignCapacity:
                    return SusiBatteryInfo.DesignCapacity;
                case GibbonGazeBatteryInfo.SpecificationInfo:
                    return SusiBatteryInfo.SpecificationInfo;
                case GibbonGazeBatteryInfo.SerialNumber:
                    return SusiBatteryInfo.SerialNumber;
                default:
                    throw new ArgumentOutOfRangeException(nameof(info), info, null);
            }
        }

        /// <summary>
        /// Both bounds are inclusive. Because the values are uint, the lower bound matters only
        /// when min is above 0.
        /// </summary>
        private static uint Clamp(uint value, uint min, uint max)
        {
            if (value < min)
                return min;
            else if (value > max)
                return max;
            else
                return value;
        }

        #endregion

        /// <summary>
        /// Progress is recomputed from the creation tick on every Update, so it does not depend on
        /// how often Update runs. The Update in the constructor writes the starting intensity
        /// straight away.
        /// </summary>
        private struct LedIntensityAnimation
        {
            private readonly int _startTick;
            private readonly Action<uint, uint> _setIntensityCallback;

            public LedIntensityAnimation(GibbonGazeLed led, float fromIntensity, float toIntensity, int duration,
                Action<uint, uint> setIntensityCallback)
            {
                Led = led;
                FromIntensity = fromIntensity;
                ToIntensity = toIntensity;
                Duration = duration;

                _setIntensityCallback = setIntensityCallback;
                Finished = false;
                _startTick = Environment.TickCount;

                Update();
            }

            public GibbonGazeLed Led { get; }
            public float FromIntensity { get; }
            public float ToIntensity { get; }
            public int Duration { get; }

            public bool Finished { get; private set; }

            /// <summary>
            /// Interpolates linearly between the two intensities, then scales and clamps the result
            /// to 0..100. For example, going from 0.2 to 0.8, halfway through gives 0.5 → 50.
            /// </summary>
            public void Update()
            {
                if (Finished)
                    return;

                // Fraction of the duration that has elapsed, at most 1. For example, 250 ms into a
                // 1000 ms fade gives 0.25. A Duration of 0 gives 1, or NaN on the very first update.
                var time = Math.Min(1f, (float) (Environment.TickCount - _startTick)/ Duration);
                var delta = (ToIntensity - FromIntensity)*time;
                var intensity = Clamp((uint) ((FromIntensity + delta)*100), 0, 100);

                _setIntensityCallback?.Invoke((uint)GibbonGazeToSusiLed(Led), intensity);

                // The last update writes the target intensity before the animation is marked
                // finished.
                if (time >= 1.0f)
                    Finished = true;
            }
        }

        /// <summary>
        /// All four keywords must appear in the lower-cased name. For example, "Speakers (USB Audio
        /// CODEC)" matches, while "Speakers (High Definition Audio)" does not. A null or empty name
        /// gives false, and Initialize is required even though no library call is made.
        /// </summary>
        public bool IsAudioJackDevice(string deviceName)
        {
            if (!_initialized)
                throw new NotInitializedExcepetion();

            if (string.IsNullOrEmpty(deviceName))
            {
                return false;
            }

            var name = deviceName.ToLower();
            var gibbonHeadphoneKeywords = new[] 
            {
                "speakers", 
                "usb",
                "audio",
                "codec",
            };

            if (gibbonHeadphoneKeywords.All((gibbonHeadphonesKeyword) => name.Contains(gibbonHeadphonesKeyword)))
            {
                return true;
            }

            return false;
        }

        /// <summary>
        /// A failed component read yields Unplugged rather than Unknown, because IsComponentEnabled
        /// returns false on failure.
        /// </summary>
        public AudioJackState GetAudioJackState()
        {
            try
            {
                return IsComponentEnabled(SusiComponent.AudioJack)? AudioJackState.Plugged : AudioJackState.Unplugged;
            }
            catch (Exception)
            {
                // We are not initialized, return unknown state
                return AudioJackState.Unknown;
            }
        }
    }
}
