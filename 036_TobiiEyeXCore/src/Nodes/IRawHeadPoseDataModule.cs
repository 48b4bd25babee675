/*
 * Head pose data source that raises RawHeadPoseData and is controlled through Start and Stop.
 */
using System;
using Tobii.EyeX.EyeTracking;

namespace Tobii.EyeX.Core.Nodes
{
    public interface IRawHeadPoseDataModule
    {
        event EventHandler<HeadDataEventArgs> RawHeadPoseData;
        void Start();
        void Stop();
    }
}
