using System;
using Tobii.EyeX.Interaction.Settings.AvailabilityControl.ConstraintAttributes;

namespace Tobii.EyeX.Interaction.Foundation.BatterySaverMode
{
    /// <summary>
    /// Reports the battery saver mode and the features it currently ignores.
    /// </summary>
    public interface IBatterySaverModeWatcher
    {
        event EventHandler<BatterySaverIgnore> EnterBatterySaverMode;

        event EventHandler<BatterySaverIgnore> ExitBatterySaverMode;

        bool BatterySaverMode { get; }

        BatterySaverIgnore BatterySaverIgnore { get; }
    }

    /// <summary>
    /// Turns the battery saver mode on and off, and sets the features it ignores.
    /// </summary>
    public interface IBatterySaverModeHandler
    {
        void StartBatterySaverMode();

        void StopBatterySaverMode();

        void AddIgnoreFlag(BatterySaverIgnore ignoreFlag);

        void RemoveIgnoreFlag(BatterySaverIgnore ignoreFlag);
    }
}
