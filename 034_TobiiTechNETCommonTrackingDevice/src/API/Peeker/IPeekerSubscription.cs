/*
 * Defines the three-way PeekerRole, including an uncertain case, and a subscription that delivers
 * PeekerData.
 */
using System;

namespace Tobii.Tech.NETCommon.TrackingDevice.API.Peeker
{
    public enum PeekerRole
    {
        NotPeeker,
        NotSure,
        Peeker
    }

    public interface IPeekerSubscription : IStreamSubscription
    {
        event EventHandler<PeekerData> Data;
    }
}
