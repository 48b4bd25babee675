/*
 * Exposes pause and resume for a device that supports them: Available is always true, the event is
 * never raised, and each call passes straight to the injected IPauseResumeActions.
 */
using System;

namespace Tobii.Experience.Streaming.Domain.CommandInterfaces.PauseResumeDevice
{
    internal class PauseResumeDeviceHandler : IPauseResumeDeviceHandler
    {
        private readonly IPauseResumeActions _actions;

        public bool Available => true;

        public event EventHandler<bool> AvailableChanged;

        public PauseResumeDeviceHandler(IPauseResumeActions actions)
        {
            _actions = actions;
        }

        public void PauseDevice()
        {
            _actions.PauseDevice();
        }

        public void ResumeDevice()
        {
            _actions.ResumeDevice();
        }
    }
}
