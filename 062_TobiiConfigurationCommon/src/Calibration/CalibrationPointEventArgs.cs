/*
 * Carries one calibration point together with its position in the sequence and the sequence
 * length. All values are set once in the constructor and never change.
 */
using System;
using Tobii.Tech.NETCommon.Mathematics;

namespace Tobii.Configuration.Common.Calibration
{
    internal class CalibrationPointEventArgs : EventArgs
    {
        public CalibrationPointEventArgs(Vector2 point, int pointNum, int totalPoints)
        {
            Point = point;
            PointNum = pointNum;
            TotalPoints = totalPoints;
        }

        public Vector2 Point { get; private set; }
        public int PointNum { get; private set; }
        public int TotalPoints { get; private set; }
    }
}
