/*
 * Turns off the sticky-keys hotkey and later restores the flags that were in place, with
 * _disabledKeys making repeated disables and unmatched enables no-ops.
 */
using Tobii.EyeX.Common.Interop;
using Tobii.Tech.NETCommon.Interop;

namespace Tobii.EyeX.Interaction.Core.Win32
{
    public class Win32AccessibilityKeysManager
    {
        private readonly User32Facade _user32;

        private StickyKeyFlags _previousShiftStickyFlags;
        private bool _disabledKeys;

        public Win32AccessibilityKeysManager(User32Facade user32)
        {
            _user32 = user32;
        }

        public void DisableShiftStickyKeys()
        {
            if (_disabledKeys)
            {
                return;
            }

            // Saved only on the first disable, so a second call cannot overwrite the original
            // flags with already-changed ones.
            _previousShiftStickyFlags = (StickyKeyFlags) _user32.GetStickyKeyFlags();
            var newFlags = _previousShiftStickyFlags;

            // Only the hotkey bit is cleared; every other saved flag is written back unchanged.
            newFlags &= ~StickyKeyFlags.SKF_HOTKEYACTIVE;
            _user32.SetStickyFlags(newFlags);

            _disabledKeys = true;
        }

        public void EnableShiftStickyKeys()
        {
            if (_disabledKeys)
            {
                _user32.SetStickyFlags(_previousShiftStickyFlags);
                _disabledKeys = false;
            }
        }
    }
}
