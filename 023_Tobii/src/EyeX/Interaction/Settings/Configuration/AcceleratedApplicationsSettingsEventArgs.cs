/*
 * Event arguments that carry a single AcceleratedApplication, set once in the constructor and
 * read-only to subscribers.
 */
using System;

namespace Tobii.EyeX.Interaction.Settings.Configuration
{
    public class AcceleratedApplicationsSettingsEventArgs : EventArgs
    {
        public AcceleratedApplicationsSettingsEventArgs(AcceleratedApplication acceleratedApplication)
        {
            AcceleratedApplication = acceleratedApplication;
        }

        public AcceleratedApplication AcceleratedApplication { get; private set; }
    }
}
