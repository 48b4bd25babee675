/*
 * Disposable screentime server contract with Run and Halt lifecycle calls and two methods that
 * send distance-to-screen and screen-break updates.
 */
using System;
using Tobii.EyeX.Interaction.Settings.IpcContract;
using Tobii.Tech.NETCommon.Timing;

namespace Tobii.EyeX.Interaction.Core.Screentime
{
    public interface IScreentimeIpcServer : IDisposable
    {
        void Run();

        void Halt();

        void SendScreentimeDistanceToScreenUpdate(InteractionScreentimeDistanceToScreen distanceToScreen);

        void SendScreentimeScreenBreaksUpdate(InteractionScreentimeScreenBreaks screenBreaks);
    }
}
