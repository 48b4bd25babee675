/*
 * Given to IStreamManager.Subscribe to decide how actions run, through Invoke or BeginInvoke.
 */
using System;

namespace Tobii.Tech.NETCommon.TrackingDevice.API
{
    public interface IInvoker
    {
        void Invoke(Action action);
        void BeginInvoke(Action action);
    }
}
