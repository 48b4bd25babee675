/*
 * The server side of screentime IPC: started with Run and stopped with Halt, it sends movement,
 * distance-to-screen and screen-break updates and is disposable.
 */
using System;
using Tobii.EyeX.Interaction.Settings.IpcContract;

namespace Tobii.EyeX.Interaction.Core.Screentime
{
    public interface IScreentimeIpcServer : IDisposable
    {
        void Run();
        void Halt();
        void SendScreentimeMovementUpdate(InteractionScreentimeMovement movement);
        void SendScreentimeDistanceToScreenUpdate(InteractionScreentimeDistanceToScreen distanceToScreen);
        void SendScreentimeScreenBreaksUpdate(InteractionScreentimeScreenBreaks screenBreaks);
    }
}
