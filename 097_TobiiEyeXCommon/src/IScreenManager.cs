namespace Tobii.EyeX.Common
{
    using System;
    using System.Collections.Generic;

    /// <summary>
    ///     The IScreenManager interfaces provides an abstraction for window location API:s and provides notifications
    ///     about monitor changes, and calibration screen information.
    /// </summary>
    /// <remarks>
    ///     Being able to swap out a window location API with one that has less quarks,
    ///     should result in being able to drop this abstraction layer.
    /// </remarks>
    public interface IScreenManager
    {
        /// <summary>
        ///     Triggered when a display setting has changed.
        /// </summary>
        event EventHandler DisplaySettingsChanged;

        /// <summary>
        ///     Gets all the screens the user currently has configured.
        /// </summary>
        /// <value>The screens.</value>
        IEnumerable<ScreenInformation> Screens { get; }
    }
}
