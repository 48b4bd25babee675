/*
 * Draws a rectangle as a dotted, 5-wide outline on a Graphics obtained for the zero window handle,
 * after converting it to pixel space with an ISpaceChanger resolved from the composition
 * container. The colour cycles through five entries, so consecutive calls use different colours.
 * The input rectangle is returned unchanged, so a call can wrap an expression inline.
 */
using System.Collections.Generic;
using System.Drawing;
using System.Drawing.Drawing2D;
using Tobii.EyeX.Common;
using Tobii.EyeX.Common.Ioc;
using Tobii.Tech.NETCommon.Mathematics;
using Color = System.Drawing.Color;
using Rectangle = Tobii.Tech.NETCommon.Mathematics.Rectangle;

namespace Tobii.Gx.Engine
{
    internal class DebugDrawer
    {
        #region ** private fields **

        private int _nextColor;
        private List<Color> _colors = new List<Color>()
        {
            Color.HotPink,
            Color.GreenYellow,
            Color.Gold,
            Color.Maroon,
            Color.DeepSkyBlue
        };
        private readonly ISpaceChanger _spaceChanger;

        #endregion
        #region ** constructor **

        internal DebugDrawer()
        {
            _spaceChanger = Composition.ResolveInstance<ISpaceChanger>();
        }

        #endregion
        #region ** public methods **

        public Rectangle Draw(Rectangle rect)
        {
            Rectangle r = _spaceChanger.ToPixelSpace(rect);

            // The index is advanced before use, so the first call draws in GreenYellow, not
            // HotPink.
            _nextColor = (_nextColor + 1) % _colors.Count;

            using (Graphics g = Graphics.FromHwnd(System.IntPtr.Zero))
            {
                using (Pen p = new Pen(_colors[_nextColor], 5.0f))
                {
                    p.DashStyle = DashStyle.Dot;
                    g.DrawRectangle(p, (float)r.X, (float)r.Y, (float)r.Width, (float)r.Height);
                }
            }

            // Returns the rectangle as given, not the pixel-space one that was drawn.
            return rect;
        }

        #endregion
    }
}
