/*
 * Event data wrapping one raw Stream Engine head pose sample, unconverted.
 */
using System;
using Tobii.StreamEngine;

namespace Tobii.EyeX.EyeTracking
{
    public class HeadPoseEventArgs : EventArgs
    {
        public HeadPoseEventArgs(tobii_head_pose_t headPoseData)
        {
            HeadPoseData = headPoseData;
        }
        public tobii_head_pose_t HeadPoseData { get; }
    }
}
