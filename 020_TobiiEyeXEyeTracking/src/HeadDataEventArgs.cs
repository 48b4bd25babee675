/*
 * Event data wrapping one converted HeadInfoData sample.
 */
using System;

namespace Tobii.EyeX.EyeTracking
{
    public sealed class HeadDataEventArgs : EventArgs
    {
        public HeadDataEventArgs(HeadInfoData headInfoData)
        {
            HeadData = headInfoData;
        }

        public HeadInfoData HeadData { get; }
    }
}
