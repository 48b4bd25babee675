/*
 * A shotgun pattern that yields a single point at the rectangle's centre.
 */
using System.Collections.Generic;
using Tobii.EyeX.Common.Interop;
using Tobii.Tech.NETCommon.Interop;
using Tobii.Tech.NETCommon.Mathematics;

namespace Tobii.EyeX.Mediation
{
    class SniperPattern : IShotgunPattern
    {
        public IEnumerable<Win32Point> GetPattern(Rectangle rect)
        {

            // Both centre coordinates are truncated toward zero by the int casts.
            yield return new Win32Point((int)rect.Center.X, (int)rect.Center.Y);
        }
    }
}
