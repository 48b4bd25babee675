using System;
using Tobii.EyeX.Common.Windows;

namespace Tobii.EyeX.Mediation
{
    internal interface IShotgunPattern
    {
        System.Collections.Generic.IEnumerable<Tobii.Tech.NETCommon.Interop.Win32Point> GetPattern(Tobii.Tech.NETCommon.Mathematics.Rectangle rect);
    }
    /// <summary>
    /// Lets callers ask for a cache refresh without rebuilding on every request, and tells them
    /// when a window goes away.
    /// </summary>
    public interface ICachePopulator
    {
        /// <summary>
        /// This method makes tentative calls to populate. This is not guaranteed to do anything.
        /// </summary>
        void TentativePopulate();

        /// <summary>
        ///     Will be raised if a window is removed to signal any cache-holders that
        ///     they have to clean up all data containing references to these windows. 
		///
		/// 	This will be called when a window is removed.
        /// </summary>
        event EventHandler<WindowRemovedEventArgs> WindowRemoved;
    }
}
