using System;
using System.Threading.Tasks;
using Tobii.Interaction;

namespace Tobii.EyeX.Interaction.Foundation.States
{
    /// <summary>
    /// Signals the engine to start a firmware update; the signal can be written, not read.
    /// </summary>
    public interface IStartFirmwareUpdateStateProvider : IDisposable
    {
        event EventHandler<EngineStateValue<bool>> Changed;

        EngineStateValue<bool> CurrentValue { get; }

        Task SetValue(bool value);
    }
}
