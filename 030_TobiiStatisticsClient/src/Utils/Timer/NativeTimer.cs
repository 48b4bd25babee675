/*
 * Picks the high-resolution timer and falls back to GenericTimer if that timer's construction
 * throws any exception.
 */
using System;
using Tobii.Statistics.Client.Common.Infrastructure;
using Tobii.Statistics.Client.Utils.Timer.Win32HPT;

namespace Tobii.Statistics.Client.Utils.Timer
{
    public class NativeTimer
    {
        public static ITimer CreateTimer()
        {
            try
            {
                return new Win32HighPerformanceTimer();
            }
            catch (Exception)
            {
                return new GenericTimer();
            }
        }
    }
}
