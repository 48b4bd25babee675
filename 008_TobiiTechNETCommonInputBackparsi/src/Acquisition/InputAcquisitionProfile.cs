/*
 * Records which keys, scan codes and mouse buttons are acquired, each paired with the modifier
 * combination it applies to, and answers for each key event whether that input is acquired.
 * Triggers arrive through AcquireKeyFrom and UnacquireKeyFrom, which both route to
 * SetAcquireState. Scan code triggers go into one map and virtual key triggers into another. Mouse
 * buttons update the AnyMouseButtonAcquired flag, and the other keys go to HandleHotKey. While
 * HotkeysEnabled is true, each acquired keyboard entry is also registered as an OS hot key through
 * HotKeyManager with an empty handler. The returned ids are kept for unregistering, and toggling
 * HotkeysEnabled registers or unregisters the whole set at once.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Tobii.Tech.NETCommon.Input.BackparsingEngine.Analysis.InputTokens;
using Tobii.Tech.NETCommon.Input.Keyboard;
using Tobii.Tech.NETCommon.Interop;
using MapVirtualKeyMapTypes = Tobii.Tech.NETCommon.Interop.User32Facade.MapVirtualKeyMapTypes;

namespace Tobii.Tech.NETCommon.Input.BackparsingEngine.Acquisition
{
    public class InputAcquisitionProfile : IInputAcquisitionProfile
    {
        public event EventHandler AnyMouseButtonAcquiredChanged = delegate { };

        /// <summary>
        /// Unacquiring stores false rather than removing the entry, so every lookup must check both
        /// presence and a true value.
        /// </summary>
        private readonly Dictionary<VirtualKeyAcquire, bool> _acquiredKeys = new Dictionary<VirtualKeyAcquire, bool>();
        private readonly Dictionary<ScanCodeAcquire, bool> _acquiredScanCodes = new Dictionary<ScanCodeAcquire, bool>();

        /// <summary>
        /// Maps each registered acquire to the id returned by HotKeyManager.Register; only nonzero
        /// ids are stored, and they are what Unregister is later given.
        /// </summary>
        private readonly Dictionary<VirtualKeyAcquire, int> _registeredVirtualHotKeys =
            new Dictionary<VirtualKeyAcquire, int>();

        private readonly Dictionary<ScanCodeAcquire, int> _registeredScanCodeHotKeys =
            new Dictionary<ScanCodeAcquire, int>();

        private readonly HotKeyManager _hotKeyManager;
        private readonly User32Facade _user32;

        public bool AnyMouseButtonAcquired { get; private set; }

        public bool IsMouseMoveAcquired { get; private set; }

        public bool IsMouseVerticalScrollAcquired { get; private set; }

        public bool IsMouseHorizontalScrollAcquired { get; private set; }

        /// <summary>
        /// When false, IsButtonAcquired reports nothing as acquired; it has no effect on OS hot key
        /// registration.
        /// </summary>
        public bool AquisitionEnabled { get; set; }

        /// <summary>
        /// Decides whether modifier keys themselves, such as Ctrl or Shift, can be reported as
        /// acquired.
        /// </summary>
        public bool AcquireModifiers { get; set; }

        public InputAcquisitionProfile(HotKeyManager hotKeyManager, User32Facade user32)
        {
            AquisitionEnabled = true;
            _hotKeyManager = hotKeyManager;
            _user32 = user32;
        }

        /// <summary>
        /// The checks run in order: acquisition disabled, injected input, and a modifier key while
        /// AcquireModifiers is off each return false before any map lookup.
        /// </summary>
        public virtual bool IsButtonAcquired(KeyData keyData)
        {
            if (!AquisitionEnabled)
            {
                return false;
            }

            if (keyData.IsInjected)
            {
                return false;
            }

            var isModifierKey = KeyboardModifiers.IsModifierKey(keyData.VirtualKeyCode);

            if (!AcquireModifiers && isModifierKey)
            {
                return false;
            }

            // Windows counts as held if either the left or the right Win key is down.
            var m = VirtualKeyExtensions.GetModifiers(
                keyData.IsCtrlKeyDown,
                keyData.IsShiftKeyDown,
                keyData.IsAltKeyDown,
                keyData.IsLeftWinKeyDown || keyData.IsRightWinKeyDown
            );

            // The scan code lookup always uses the modifiers currently held, including in the
            // modifier-key case below.
            var scanAcq = new ScanCodeAcquire(keyData.ScanCode, m);
            var virtAcq = new VirtualKeyAcquire(keyData.Key, m);

            // For a modifier key, only key-down can match, and the virtual key lookup drops the
            // held modifiers. An entry acquired with ModifierKeys.None therefore matches whatever
            // modifier flags the event reports.
            if (AcquireModifiers && isModifierKey)
            {
                if (keyData.ButtonState == ButtonState.Up)
                {
                    return false;
                }

                virtAcq = new VirtualKeyAcquire(keyData.Key, ModifierKeys.None);
            }

            // The event is acquired if either map holds a true entry for its key.
            return (_acquiredKeys.ContainsKey(virtAcq) && _acquiredKeys[virtAcq])
                   || (_acquiredScanCodes.ContainsKey(scanAcq) && _acquiredScanCodes[scanAcq]);
        }

        private bool _hotkeysEnabled;

        /// <summary>
        /// Setting the same value does nothing. Enabling registers every acquired keyboard entry
        /// with the OS, and disabling unregisters everything stored.
        /// </summary>
        public bool HotkeysEnabled
        {
            get { return _hotkeysEnabled; }

            set
            {
                if (_hotkeysEnabled == value)
                {
                    return;
                }

                _hotkeysEnabled = value;

                if (_hotkeysEnabled)
                {
                    RegisterHotkeys();
                }
                else
                {
                    UnRegisterHotkeys();
                }
            }
        }

        /// <summary>
        /// Both id maps are emptied, but the acquired maps are left as they are, so enabling hot
        /// keys again re-registers the same set.
        /// </summary>
        private void UnRegisterHotkeys()
        {
            foreach (var registeredHotKey in _registeredVirtualHotKeys)
            {
                // First, unregister previously associated hot keys in the OS
                _hotKeyManager.Unregister(registeredHotKey.Value);
            }

            _registeredVirtualHotKeys.Clear();

            foreach (var registeredHotKey in _registeredScanCodeHotKeys)
            {
                // First, unregister previously associated hot keys in the OS
                _hotKeyManager.Unregister(registeredHotKey.Value);
            }

            _registeredScanCodeHotKeys.Clear();
        }

        /// <summary>
        /// Registers only acquires whose value is true. Mouse buttons in the virtual key map are
        /// skipped, as they cannot be OS hot keys.
        /// </summary>
        private void RegisterHotkeys()
        {
            foreach (
                var virtualKeyAcquire in
                _acquiredKeys.Where(x => x.Value && !x.Key.VirtualKey.IsMouseButton())
                    .Select(x => x.Key))
            {
                HandleHotKey(virtualKeyAcquire, true);
            }

            // Scan code entries go through the HandleHotKey overload that first translates the
            // scan code to a virtual key.
            foreach (
                var virtualKeyAcquire in
                _acquiredScanCodes.Where(x => x.Value)
                    .Select(x => x.Key))
            {
                HandleHotKey(virtualKeyAcquire, true);
            }
        }

        /// <summary>
        /// The acquired maps are emptied before HandleMouseButton(false), so its recheck finds no
        /// acquired mouse button and drops the flag, raising the event if the flag was set.
        /// HotkeysEnabled itself is kept, so later acquires register again.
        /// </summary>
        public void Clear()
        {
            _acquiredKeys.Clear();
            _acquiredScanCodes.Clear();
            HandleMouseButton(false);

            UnRegisterHotkeys();

            IsMouseMoveAcquired = false;
            IsMouseHorizontalScrollAcquired = false;
            IsMouseVerticalScrollAcquired = false;
        }

        public void AcquireKeyFrom(KeyInputTriggerBase trigger)
        {
            SetAcquireState(trigger, true);
        }

        public void UnacquireKeyFrom(KeyInputTriggerBase trigger)
        {
            SetAcquireState(trigger, false);
        }

        /// <summary>
        /// A scan code trigger is tested first. A trigger of neither type throws ArgumentException,
        /// and a null trigger passes both casts and then throws NullReferenceException at GetType.
        /// </summary>
        private void SetAcquireState(KeyInputTriggerBase trigger, bool acquire)
        {
            var scanTrigger = trigger as ScanCodeTrigger;

            if (scanTrigger != null)
            {
                var acquire1 = new ScanCodeAcquire(scanTrigger.ScanCode, scanTrigger.TriggerKeyModifiers);
                // The same entry is overwritten with true or false, so an acquire followed by an
                // unacquire leaves a false entry behind.
                _acquiredScanCodes[acquire1] = acquire;

                HandleHotKey(acquire1, acquire);

                return;
            }

            var virtTrigger = trigger as VirtualKeyTrigger;
            if (virtTrigger != null)
            {
                // Each key of the trigger gets its own entry carrying the trigger's modifiers, so
                // a multi-key trigger is acquired key by key.
                foreach (var virtualKey in virtTrigger.TriggerKeys.Keys)
                {
                    var virtualKeyAcquire = new VirtualKeyAcquire(virtualKey, virtTrigger.TriggerKeyModifiers);
                    _acquiredKeys[virtualKeyAcquire] = acquire;

                    // Mouse buttons never become OS hot keys; they only drive the
                    // AnyMouseButtonAcquired flag.
                    if (virtualKey.IsMouseButton())
                    {
                        HandleMouseButton(acquire);
                    }
                    else
                    {
                        HandleHotKey(virtualKeyAcquire, acquire);
                    }
                }
                return;
            }

            throw new ArgumentException("Trigger type cannot be acquired: " + trigger.GetType().FullName);
        }

        /// <summary>
        /// Registers only when acquiring while hot keys are enabled, and skips an acquire already
        /// registered so no duplicate OS registration occurs. Any other case, including an
        /// unacquire, removes an existing registration if there is one.
        /// </summary>
        private void HandleHotKey(VirtualKeyAcquire virtualKeyAcquire, bool acquire)
        {
            if (acquire && HotkeysEnabled)
            {
                // Register as hot key in the OS

                if (_registeredVirtualHotKeys.ContainsKey(virtualKeyAcquire))
                {
                    return;
                }

                // The handler is empty, so the registration only claims the key combination from
                // the OS and runs no code when it fires.
                var hotKeyHandlerId = _hotKeyManager.Register(virtualKeyAcquire.ModifierKeys, virtualKeyAcquire.VirtualKey, delegate
                {
                });
                // An id of 0 is not stored, so a failed registration leaves no entry, and a later
                // acquire while enabled tries again.
                if (hotKeyHandlerId != 0)
                {
                    _registeredVirtualHotKeys.Add(virtualKeyAcquire, hotKeyHandlerId);
                }
            }
            else
            {
                if (_registeredVirtualHotKeys.ContainsKey(virtualKeyAcquire))
                {
                    // Unregister hot key in the OS
                    _hotKeyManager.Unregister(_registeredVirtualHotKeys[virtualKeyAcquire]);
                    _registeredVirtualHotKeys.Remove(virtualKeyAcquire);
                }
            }
        }

        private void HandleHotKey(ScanCodeAcquire scanCodeAcquire, bool acquire)
        {
            if (acquire && HotkeysEnabled)
            {
                // Register as hot key in the OS

                if (_registeredScanCodeHotKeys.ContainsKey(scanCodeAcquire))
                {
                    return;
                }

                // OS hot keys are registered by virtual key, so the scan code is translated with
                // MapVirtualKey using the scan-code-to-virtual-key mapping.
                var virtualKey =
                    (VirtualKey)
                        _user32.MapVirtualKey(scanCodeAcquire.ScanCode.ToUInt(), MapVirtualKeyMapTypes.ScancodeToVKey);

                var hotKeyHandlerId = _hotKeyManager.Register(scanCodeAcquire.ModifierKeys, virtualKey, delegate
                {
                });
                if (hotKeyHandlerId != 0)
                {
                    _registeredScanCodeHotKeys.Add(scanCodeAcquire, hotKeyHandlerId);
                }
            }
            else
            {
                if (_registeredScanCodeHotKeys.ContainsKey(scanCodeAcquire))
                {
                    // Unregister hot key in the OS
                    _hotKeyManager.Unregister(_registeredScanCodeHotKeys[scanCodeAcquire]);
                    _registeredScanCodeHotKeys.Remove(scanCodeAcquire);
                }
            }
        }

        /// <summary>
        /// The flag is set, and the event raised with null args, only on a false-to-true change. On
        /// unacquire it is cleared only when no true mouse button entry remains, so releasing one
        /// of two acquired mouse buttons keeps it true.
        /// </summary>
        private void HandleMouseButton(bool acquire)
        {
            if (acquire && !AnyMouseButtonAcquired)
            {
                AnyMouseButtonAcquired = true;
                AnyMouseButtonAcquiredChanged(this, null);
            }
            else if (!acquire && AnyMouseButtonAcquired)
            {
                if (!_acquiredKeys.Any(x => x.Key.VirtualKey.IsMouseButton() && x.Value))
                {
                    AnyMouseButtonAcquired = false;
                    AnyMouseButtonAcquiredChanged(this, null);
                }
            }
        }

        /// <summary>
        /// Dictionary key pairing a scan code with a modifier set; equality and hashing use both
        /// fields, so the same scan code with different modifiers is a separate entry.
        /// </summary>
        internal struct ScanCodeAcquire
        {
            private readonly ScanCode _scanCode;
            private readonly ModifierKeys _modifierKeys;

            public ScanCodeAcquire(ScanCode scanCode, ModifierKeys modifierKeys)
            {
                _scanCode = scanCode;
                _modifierKeys = modifierKeys;
            }

            public ModifierKeys ModifierKeys
            {
                get { return _modifierKeys; }
            }

            public ScanCode ScanCode
            {
                get { return _scanCode; }
            }

            public bool Equals(ScanCodeAcquire other)
            {
                return ScanCode.Equals(other.ScanCode) && ModifierKeys == other.ModifierKeys;
            }

            public override bool Equals(object obj)
            {
                // Since this is a struct, a null object can never be equal; otherwise a boxed
                // ScanCodeAcquire is unboxed and compared field by field.
                if (ReferenceEquals(null, obj)) return false;
                return obj is ScanCodeAcquire && Equals((ScanCodeAcquire) obj);
            }

            public override int GetHashCode()
            {
                unchecked
                {
                    // unchecked lets the multiplication wrap instead of throwing on overflow. The
                    // factor 397 spreads the scan code hash before the modifiers are XORed in.
                    return (ScanCode.GetHashCode() * 397) ^ (int) ModifierKeys;
                }
            }

            public static bool operator ==(ScanCodeAcquire left, ScanCodeAcquire right)
            {
                return left.Equals(right);
            }

            public static bool operator !=(ScanCodeAcquire left, ScanCodeAcquire right)
            {
                return !left.Equals(right);
            }
        }

        /// <summary>
        /// Dictionary key pairing a virtual key with a modifier set; two acquires are equal only
        /// when both match.
        /// </summary>
        internal struct VirtualKeyAcquire
        {
            private readonly VirtualKey _virtualKey;
            private readonly ModifierKeys _modifierKeys;

            public VirtualKeyAcquire(VirtualKey virtualKey, ModifierKeys modifierKeys)
            {
                _virtualKey = virtualKey;
                _modifierKeys = modifierKeys;
            }

            public VirtualKey VirtualKey
            {
                get { return _virtualKey; }
            }

            public ModifierKeys ModifierKeys
            {
                get { return _modifierKeys; }
            }

            public bool Equals(VirtualKeyAcquire other)
            {
                return _virtualKey == other._virtualKey && ModifierKeys == other.ModifierKeys;
            }

            public override bool Equals(object obj)
            {
                if (ReferenceEquals(null, obj)) return false;
                return obj is VirtualKeyAcquire && Equals((VirtualKeyAcquire) obj);
            }

            public override int GetHashCode()
            {
                unchecked
                {
                    // For a key code of 65 and a modifier value m, the hash is 65 * 397 = 25805,
                    // XOR m.
                    return ((int) _virtualKey * 397) ^ (int) ModifierKeys;
                }
            }

            public static bool operator ==(VirtualKeyAcquire left, VirtualKeyAcquire right)
            {
                return left.Equals(right);
            }

            public static bool operator !=(VirtualKeyAcquire left, VirtualKeyAcquire right)
            {
                return !left.Equals(right);
            }
        }
    }
}
