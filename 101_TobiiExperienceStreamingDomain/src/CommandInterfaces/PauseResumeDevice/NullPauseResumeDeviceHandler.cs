/*
 * Represents a device without pause and resume: Available is always false, AvailableChanged is
 * never raised, and both actions throw NotImplementedException.
 */
using System;

namespace Tobii.Experience.Streaming.Domain.CommandInterfaces.PauseResumeDevice
{
    internal class NullPauseResumeDeviceHandler : IPauseResumeDeviceHandler
    {
        public bool Available => false;

        public event EventHandler<bool> AvailableChanged;

        public void PauseDevice()
        {
            throw new NotImplementedException();
        }

        public void ResumeDevice()
        {
            throw new NotImplementedException();
        }
  }
}
