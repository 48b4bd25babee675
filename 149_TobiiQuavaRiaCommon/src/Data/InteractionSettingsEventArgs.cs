/*
 * Event data carrying the effective interaction settings after a change, fixed at construction, as
 * raised by EffectiveInteractionSettingsChanged.
 */
using System;
using Tobii.QuavaRia.Common.Settings;

namespace Tobii.QuavaRia.Common.Data
{
    public sealed class InteractionSettingsEventArgs : EventArgs
    {
        public InteractionSettings EffectiveInteractionSettings { get; private set; }

        public InteractionSettingsEventArgs(InteractionSettings settings)
        {
            EffectiveInteractionSettings = settings;
        }
    }
}
