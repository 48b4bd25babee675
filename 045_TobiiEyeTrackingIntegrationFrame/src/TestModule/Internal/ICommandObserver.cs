/*
 * Exposes incoming test commands as an event; disposing it stops the observing.
 */
using System;
using Tobii.EyeTracking.Integration.Framework.Internal;

namespace Tobii.EyeTracking.Integration.Framework.TestModule.Internal
{
    /// <summary>
    /// Interface for CommandObserver
    /// </summary>
    public interface ICommandObserver : IDisposable
    {
        event EventHandler<TestCommand> CommandReceived;
    }
}
