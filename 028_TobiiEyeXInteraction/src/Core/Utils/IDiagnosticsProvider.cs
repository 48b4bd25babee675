using System;

namespace Tobii.EyeX.Interaction.Core.Utils
{
    /// <summary>
    /// Publishes diagnostics to the registry while they are switched on there, from its
    /// construction until it is disposed.
    /// </summary>
    public interface IDiagnosticsProvider : IDisposable
    {
    }
}
