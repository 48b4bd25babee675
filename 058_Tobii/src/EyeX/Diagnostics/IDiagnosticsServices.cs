/*
 * Contract for a diagnostics connection: connection status, a coordinate space changer, events for
 * world-model updates and queries, and asynchronous fetching of snapshots and point cache image
 * data.
 */
using System;
using System.Threading.Tasks;
using Tobii.EyeX.Common;
using Tobii.Tech.NETCommon.Mathematics;
using Tobii.EyeX.Diagnostics.Framework;
using Tobii.EyeX.Framework;

namespace Tobii.EyeX.Diagnostics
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
