using System;
using Tobii.Tech.NETCommon.Input.BackparsingEngine;
using Tobii.EyeX.Server.Common;
using Tobii.Interaction.Framework;

namespace Tobii.EyeX.Core
{
    /// <summary>
    /// Defines a component used to transform input-history (key data with additional meta-data) into actions to send.
    /// </summary>
    public interface IKeyboardInputHandler
    {
        /// <summary>
        /// Should be hooked up to the input-history-message manager's input history event, to be notified when there is
        /// a new input history.
        /// </summary>
        /// <param name="sender">Sender of event</param>
        /// <param name="e">Input-history-event arguments</param>
        void CheckInput(object sender, InputHistoryEventArgs e);

        /// <summary>
        /// Fires when there is a new action to communicate.
        /// </summary>
        event EventHandler<CommandEventArg<ActionType>> ActionFromKeyboardReceived;

        /// <summary>
        /// Fires when there is a new action to switch interaction mode.
        /// </summary>
        event EventHandler<CommandEventArg<InternalActionType>> InternalActionFromKeyboardReceived;
    }
}
