/*
 * Event data wrapping one raw Stream Engine gaze sample as received.
 */
using System;
using Tobii.StreamEngine;

namespace Tobii.EyeX.EyeTracking
{
    public class GazeEventArgs : EventArgs
    {
        public GazeEventArgs(tobii_gaze_data_t gazeData)
        {
            this.GazeData = gazeData;
        }
        public tobii_gaze_data_t GazeData { get; private set; }
    }
}
