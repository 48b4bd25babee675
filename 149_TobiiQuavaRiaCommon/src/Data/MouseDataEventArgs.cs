/*
 * Event data wrapping one mouse position, stored in a readonly field and exposed as Data.
 */
using System;
using System.Windows;

namespace Tobii.QuavaRia.Common.Data
{
    public class MouseDataEventArgs : EventArgs
    {
        private readonly Point _item;

        public MouseDataEventArgs(Point item)
        {
            _item = item;
        }

        public Point Data
        {
            get { return _item; }
        }
    }
}
