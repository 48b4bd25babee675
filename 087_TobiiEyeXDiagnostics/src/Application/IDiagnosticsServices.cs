/*
 * Defines what the diagnostics view model needs from a connection: connection state, a space
 * changer for world-to-pixel conversion, async snapshot and point-cache fetches, and world-model
 * and query events.
 */
using System;
using System.Threading.Tasks;
using Tobii.EyeX.Common;
using Tobii.Tech.NETCommon.Mathematics;
using Tobii.EyeX.Diagnostics.Framework;
using Tobii.EyeX.Framework;

namespace Tobii.EyeX.Diagnostics.Application
{
    public interface IDiagnosticsServices
    {
        event EventHandler WorldModelUpdated;
        event EventHandler<QueryInfoEventArgs> Query;

        bool IsConnected { get; }

        ISpaceChanger SpaceChanger { get; }

        Task<ISnapshot> GetSnapshot(Rectangle bounds);

        Task<PointCacheImageData> GetPointCacheImageData();
    }
}
