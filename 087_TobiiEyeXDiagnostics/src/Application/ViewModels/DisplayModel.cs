/*
 * Holds one screen's bounds, which the world-model view model passes in already normalized to the
 * virtual screen.
 */
using System.Windows;
using Tobii.Tech.NETCommon.Mathematics;
using Rect = System.Windows.Rect;

namespace Tobii.EyeX.Diagnostics.Application.ViewModels
{
    public class DisplayModel
    {
        public DisplayModel(Rectangle bounds)
        {
            Bounds = bounds;
        }

        public Rectangle Bounds { get; private set; }

    }
}
