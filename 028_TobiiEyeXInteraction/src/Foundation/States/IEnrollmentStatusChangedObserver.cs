using System;

namespace Tobii.EyeX.Interaction.Foundation.States
{
    /// <summary>
    /// Raised when the engine reports a change of the face enrollment status.
    /// </summary>
    public interface IEnrollmentStatusChangedObserver : IDisposable
    {
        event EventHandler EnrollmentStatusUpdated;
    }
}
