/*
 * Gives read access to the window infos currently held in a window cache.
 */
using System.Collections.Generic;
using Tobii.EyeX.Common.Windows;

namespace Tobii.EyeX.Mediation
{
    public interface ICachedWindowsLocator
    {
        IEnumerable<WindowInfoMgd2> CachedWindows { get; }
    }
}
