/*
 * Event arguments that pass one DisplayAttentionData snapshot to handlers of an attention change.
 */
using System;

namespace Tobii.EyeX.Interaction.Modules.Pointers.Behaviors
{
    public class DisplayAttentionChangeEvent : EventArgs
    {
        public DisplayAttentionChangeEvent(DisplayAttentionData data)
        {
            Data = data;
        }

        public DisplayAttentionData Data { get; }
    }
}
