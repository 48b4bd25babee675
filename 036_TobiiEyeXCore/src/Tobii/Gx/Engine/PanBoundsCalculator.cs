/*
 * Base class for pan bound calculators. It stores the pan area, the orientation and three breadths
 * used as millimetre limits: a minimum, a maximum and a buffer that derived classes use to reach
 * past the area's edges. AdjustRatio brings a fraction of a size within the minimum and maximum
 * breadths. Derived classes call it while they split the area into regions.
 */
using System.Drawing;
using System.Drawing.Drawing2D;
using Tobii.EyeX.Common;
using Tobii.EyeX.Common.Extensions;
using Tobii.EyeX.Common.Ioc;
using Tobii.Tech.NETCommon.Mathematics;
using Tobii.Interaction.Framework;
using Color = System.Drawing.Color;
using Pen = System.Drawing.Pen;
using Rectangle = Tobii.Tech.NETCommon.Mathematics.Rectangle;

namespace Tobii.Gx.Engine
{
    internal class PanBoundsCalculator
    {
        #region ** protected members **

        protected const double Epsilon = 1e-6f;

        protected Rectangle _panArea;
        protected bool _vertical;
        protected double _minBreadth;
        protected double _maxBreadth;
        protected double _bufferBreadth;

        #endregion
        #region ** constructors **

        internal PanBoundsCalculator(Rectangle panArea, bool vertical, double minBreadth, double maxBreadth, double bufferBreadth)
        {
            _panArea = panArea;
            _vertical = vertical;
            _minBreadth = minBreadth;
            _maxBreadth = maxBreadth;
            _bufferBreadth = bufferBreadth;
        }

        #endregion
        #region ** protected methods **

        /// <summary>
        /// Example with minimum 15 and maximum 50 over size 100: ratio 0.1 gives 10 &lt; 15, so
        /// 0.15; ratio 0.8 with adjustMaximumSize gives 80 &gt; 50, so 0.5. Over size 20, ratio 0.2
        /// needs 0.75 for the minimum and is capped at 0.5.
        /// </summary>
        protected double AdjustRatio(double ratio, double size, bool adjustMaximumSize)
        {
            // if size is zero then we cannot perform a legal screen calculation on this ratio
            if (size < Epsilon)
                return 0;

            // zero ratios are always good
            if (ratio < Epsilon)
                return ratio;

            // check for minimum required distances (in mm)
            if (size * ratio < _minBreadth)
            {
                ratio = _minBreadth / size;
                // However large the minimum breadth, the ratio is capped at half of the size.
                if (ratio > 0.5)
                    ratio = 0.5;
            }

            // check for maximum required distances (in mm)
            if (adjustMaximumSize)
            {
                // The maximum check runs after the minimum one, so when both apply the maximum
                // decides.
                if (size * ratio > _maxBreadth)
                    ratio = _maxBreadth / size;
            }

            return ratio;
        }
        #endregion

    }
}
