/*
 * Holds the battery saver on/off state plus a set of ignore flags, and broadcasts both through two
 * events. Every state or flag change calls FireEvent, which raises EnterBatterySaverMode while the
 * mode is on and ExitBatterySaverMode while it is off, passing the current flags either way.
 * Changes are not compared with the previous state, so repeated calls raise the event again.
 */
using System;
using Tobii.Experience.Logging.Abstractions;

namespace Tobii.EyeX.Interaction.Foundation.BatterySaverMode
{
    using Settings = Tobii.EyeX.Interaction.Settings;

    sealed class BatterySaverModeWatcher : IBatterySaverModeWatcher, IBatterySaverModeHandler
    {
        public event EventHandler<Settings.AvailabilityControl.ConstraintAttributes.BatterySaverIgnore>
            EnterBatterySaverMode;

        public event EventHandler<Settings.AvailabilityControl.ConstraintAttributes.BatterySaverIgnore>
            ExitBatterySaverMode;

        public bool BatterySaverMode { get; private set; }

        public void StartBatterySaverMode()
        {
            BatterySaverMode = true;
            FireEvent();
        }

        public void StopBatterySaverMode()
        {
            BatterySaverMode = false;
            FireEvent();
        }

        public Settings.AvailabilityControl.ConstraintAttributes.BatterySaverIgnore BatterySaverIgnore
        {
            get;
            private set;
        }

        public void AddIgnoreFlag(Settings.AvailabilityControl.ConstraintAttributes.BatterySaverIgnore ignoreFlag)
        {
            // Bitwise OR keeps the flags already set; adding a flag that is present leaves the set
            // unchanged but still fires the event.
            BatterySaverIgnore |= ignoreFlag;
            this.LogDebug($"Battery saver started ignoring {ignoreFlag}");
            FireEvent();
        }

        public void RemoveIgnoreFlag(Settings.AvailabilityControl.ConstraintAttributes.BatterySaverIgnore ignoreFlag)
        {
            // AND with the complement clears only the given bits: with A and B set, removing B
            // leaves A, and removing an unset flag changes nothing.
            BatterySaverIgnore = BatterySaverIgnore &
                                 ~ignoreFlag;
            this.LogDebug($"Battery saver stopped ignoring {ignoreFlag}");
            FireEvent();
        }

        private void FireEvent()
        {
            this.LogDebug($"Battery saver mode changed to {BatterySaverMode}");
            // Because flag changes also come through here, listeners receive the event that
            // matches the current mode with the updated flags, even when the mode itself did not
            // change.
            if (BatterySaverMode)
            {
                EnterBatterySaverMode?.Invoke(this, BatterySaverIgnore);
            }
            else
            {
                ExitBatterySaverMode?.Invoke(this, BatterySaverIgnore);
            }
        }
    }
}
