/*
 * Internal check of whether a stream type is enabled; handled shows whether this enabler gave an
 * answer.
 */
using System;

namespace Tobii.Tech.NETCommon.TrackingDevice.API
{
    internal interface IStreamEnabler
    {
        event EventHandler<StreamType> IsEnabledChanged;

        bool IsEnabled(StreamType streamType, out bool handled);
    }
}
