/*
 * Tracks one window's screen rectangle as a region of interest and forwards changed-rectangle
 * lists to subscribers. UpdateRegionOfInterest re-reads the window's rectangle through
 * IWindowInfoManager; OnRectanglesChanged copies the incoming sequence into a list and raises
 * RectanglesChanged.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Tobii.Tech.NETCommon.Mathematics;
using Tobii.EyeX.Interaction.Core.Win32;

namespace Tobii.EyeX.Interaction.Core.ScreenChangesDetection
{
    public class WindowScreenChangesListener : IScreenChangesListener
    {
        public class RectanglesChangedEventArgs : EventArgs
        {
            public RectanglesChangedEventArgs(List<Rectangle> rectangles)
            {
                Rectangles = rectangles;
            }

            public List<Rectangle> Rectangles { get; private set; }
        }

        private readonly IWindowInfoManager _windowInfoManager;
        private readonly IntPtr _windowHandle;

        public WindowScreenChangesListener(IWindowInfoManager windowInfoManager, IntPtr windowHandle)
        {
            _windowInfoManager = windowInfoManager;
            _windowHandle = windowHandle;
        }

        /// <summary>
        /// Starts with an empty handler, so raising the event needs no null check even with no
        /// subscribers.
        /// </summary>
        public event EventHandler<RectanglesChangedEventArgs> RectanglesChanged = (a, b) => { };

        public Rectangle RegionOfInterest { get; private set; }

        public Func<Rectangle, bool> Filter { get; private set; }

        public void OnRectanglesChanged(IEnumerable<Rectangle> rectangles)
        {
            // ToList enumerates the sequence once, so every subscriber gets the same fixed list.
            RectanglesChanged(this, new RectanglesChangedEventArgs(rectangles.ToList()));
        }

        public void UpdateRegionOfInterest()
        {
            RegionOfInterest = _windowInfoManager.GetWindowInfo(_windowHandle).Rect;
        }
    }
}
