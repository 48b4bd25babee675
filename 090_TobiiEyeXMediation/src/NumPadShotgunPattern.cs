/*
 * Yields nine points in a 3x3 grid over a rectangle, like a numeric keypad: the corners, the edge
 * midpoints and the centre.
 */
using System.Collections.Generic;
using Tobii.EyeX.Common.Interop;
using Tobii.Tech.NETCommon.Interop;
using Tobii.Tech.NETCommon.Mathematics;

namespace Tobii.EyeX.Mediation
{
    internal class NumPadShotgunPattern : IShotgunPattern
    {
        public IEnumerable<Win32Point> GetPattern(Rectangle rect)
        {
            double stepX = rect.Width / 2.0;
            double stepY = rect.Height / 2.0;

            for (int i = 0; i <= 2; i++)
            {
                // The outer loop steps x, so the points come out column by column. For example,
                // (0,0,10,10) yields (0,0), (0,5), (0,10), then (5,0) and onward.
                for (int j = 0; j <= 2; j++)
                {
                    double x = rect.X + (stepX*i);
                    double y = rect.Y + (stepY*j);

                    // The int casts truncate any fractional half-steps.
                    yield return new Win32Point((int) x, (int) y);
                }
            }
        }
    }
}
