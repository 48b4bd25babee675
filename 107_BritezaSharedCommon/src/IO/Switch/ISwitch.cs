using System;

namespace Briteza.Shared.Common.IO.Switch
{
    /**
     * Interface for dealing with simple switches inside different controllers.
     */
    public interface ISwitch: IDisposable
    {
        /// <summary>
        /// Raised when the switch triggers, according to its Settings.
        /// </summary>
        event EventHandler Activated;
        /**
         * This method enables the switching mechanism.
         */
        void Enable();

        /**
         * This method disables the switching mechanism.
         */
        void Disable();

        /**
         * This method tells whether the Switch is enabled or disabled.
         */
        bool IsEnabled { get; }

        /// <summary>
        /// Settings raise change events, so a switch can react to edits while running.
        /// </summary>
        ISwitchSettings Settings { get; }
    }
}
