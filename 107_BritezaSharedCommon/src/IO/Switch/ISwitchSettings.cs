using System;

namespace Briteza.Shared.Common.IO.Switch
{
    /**
     * Switch trigger behavior types
     */
    public enum SwitchTriggerBehavior
    {
        /** Switch triggers on physicall release */
        TriggerOnRelease,
        /** Switch triggers on timeout after pressing */
        TriggerOnTimeout
    }

    /// <summary>
    /// Each property has a matching change event so listeners can apply new values without polling.
    /// </summary>
    public interface ISwitchSettings
    {
        /// <summary>
        /// Raised when the required press duration, in milliseconds, changes.
        /// </summary>
        event EventHandler ClickPressDurationMsChanged;
        event EventHandler ClickReboundDurationMsChanged;
        event EventHandler TriggerBehaviorChanged;
        event EventHandler SwitchKeyChanged;

        /**
         * Duration how long the switch must be pressed to trigger a click
         */
        int ClickPressDurationMs { get; set; }

        /**
         * Refrac time after a click was triggered before a new click is allowed
         */
        int ClickReboundDurationMs { get; set; }

        /**
         * Define if the switch triggers on physicall release or on timeout after press
         */
        SwitchTriggerBehavior TriggerBehavior { get; set; }

        /**
         * Key name for assigned switch 
         */
        string SwitchKey { get; set; }
    }
}
