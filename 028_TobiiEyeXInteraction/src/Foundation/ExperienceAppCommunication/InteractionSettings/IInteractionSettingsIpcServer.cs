using System;

namespace Tobii.EyeX.Interaction.Settings
{
    /// <summary>
    /// Serves the settings commands that the companion app writes to the engine state, from Run
    /// until Halt.
    /// </summary>
    public interface IInteractionSettingsIpcServer : IDisposable
    {
        void Run();

        void Halt();
    }
}
