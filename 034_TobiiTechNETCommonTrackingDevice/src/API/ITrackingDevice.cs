/*
 * Declares three small provider contracts. The URI and user name providers each expose a value
 * plus a Changed event that consumers can use to reread it. The license provider exposes only a
 * key and has no change event.
 */
using System;
using Tobii.Tech.NETCommon.TrackingDevice.API.Presence;
using Tobii.Tech.NETCommon.TrackingDevice.API.UserPresence;
using Tobii.Tech.NETCommon.TrackingDevice.API.LowFreqHeadPosition;
using Tobii.Tech.NETCommon.TrackingDevice.API.LowFreqHeadRotation;
using Tobii.Tech.NETCommon.TrackingDevice.API.HeadPose;
using Tobii.Tech.NETCommon.TrackingDevice.API.RawGaze;

namespace Tobii.Tech.NETCommon.TrackingDevice.API
{
    public interface IUriProvider
    {
        event EventHandler Changed;
	    Uri Uri { get; }
    }

    public interface IUserNameProvider
    {
        event EventHandler Changed;

        string UserName { get; }
    }

    public interface ILicenseProvider
    {
	    string Key { get; }
    }
}
