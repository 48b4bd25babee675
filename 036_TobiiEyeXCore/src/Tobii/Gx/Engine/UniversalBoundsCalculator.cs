/*
 * When constructed, splits the pan area into rectangles keyed by pan direction and exposes them
 * through Bounds. The regions are up and down bands, optional middle up and down bands, a central
 * None region, and left and right side strips. A NaN ratio means not set; defaults are derived
 * from the other ratios in a way that depends on orientation. AdjustRatio then enforces the
 * breadth limits, applying the maximum only to ratios that were given. Limits use the area's
 * coordinates, and a zero ratio pushes its limit past the edge by bufferBreadth.
 */
using System;
using System.Collections.Generic;
using Tobii.EyeX.Common.Extensions;
using Tobii.Tech.NETCommon.Mathematics;
using Tobii.Interaction.Framework;
using Rectangle = Tobii.Tech.NETCommon.Mathematics.Rectangle;

namespace Tobii.Gx.Engine
{
    internal class UniversalBoundsCalculator : PanBoundsCalculator
    {

        #region ** public members **

        /// <summary>
        /// Exposes the dictionary that the constructor fills once; a direction with no region has
        /// no key.
        /// </summary>
        public Dictionary<PanDirection, List<Rectangle>> Bounds { get { return _panBounds; } }

        #endregion

        #region ** private members **

        /// <summary>
        /// AddRegion creates each list on first use, so one direction can hold several rectangles.
        /// </summary>
        private readonly Dictionary<PanDirection, List<Rectangle>> _panBounds = new Dictionary<PanDirection, List<Rectangle>>();
        private readonly double _upperRatio;
        private readonly double _middleUpperRatio;
        private readonly double _middleLowerRatio;
        private readonly double _lowerRatio;
        private readonly double _sidesRatio;

        #endregion

        #region ** constructors **

        internal UniversalBoundsCalculator(Rectangle panArea, bool vertical, double minBreadth, double maxBreadth, double bufferBreadth, double upperRatio, double middleUpperRatio, double middleLowerRatio, double lowerRatio, double sidesRatio)
            : base(panArea, vertical, minBreadth, maxBreadth, bufferBreadth)
        {
            _upperRatio = upperRatio;
            _middleUpperRatio = middleUpperRatio;
            _middleLowerRatio = middleLowerRatio;
            _lowerRatio = lowerRatio;
            _sidesRatio = sidesRatio;

            CalculateAreas();
        }

        #endregion
        #region ** private methods **

        private void AddRegion(PanDirection direction, Rectangle region)
        {
            if (!_panBounds.ContainsKey(direction))
                _panBounds.Add(direction, new List<Rectangle>());

            _panBounds[direction].Add(region);
        }

        private void CalculateAreas()
        {
            double UR, MUR, MLR, LR, SR;
            if (_vertical)
            {
                // Vertical: a missing upper or lower ratio becomes the complement of the other
                // (lower 0.3 gives upper 0.7). Missing middle ratios copy the outer ones, and
                // missing sides become 0.
                UR = Double.IsNaN(_upperRatio) ? (1.0 - _lowerRatio) : _upperRatio;
                LR = Double.IsNaN(_lowerRatio) ? (1.0 - _upperRatio) : _lowerRatio;
                MUR = Double.IsNaN(_middleUpperRatio) ? UR : _middleUpperRatio;
                MLR = Double.IsNaN(_middleLowerRatio) ? LR : _middleLowerRatio;
                SR = Double.IsNaN(_sidesRatio) ? 0.0 : _sidesRatio;
            }
            else
            {
                // Horizontal: a missing upper or lower ratio copies the other one, or becomes 0 if
                // both are missing; missing sides become 0.5.
                UR = Double.IsNaN(_upperRatio) ? (Double.IsNaN(_lowerRatio) ? 0.0 : _lowerRatio) : _upperRatio;
                LR = Double.IsNaN(_lowerRatio) ? (Double.IsNaN(_upperRatio) ? 0.0 : _upperRatio) : _lowerRatio;
                MUR = Double.IsNaN(_middleUpperRatio) ? UR : _middleUpperRatio;
                MLR = Double.IsNaN(_middleLowerRatio) ? LR : _middleLowerRatio;
                SR = Double.IsNaN(_sidesRatio) ? 0.5 : _sidesRatio;
            }
            // Upper and lower ratios are checked against the height and sides against the width;
            // the maximum breadth applies only when that ratio was given explicitly.
            UR = AdjustRatio(UR, _panArea.Height, !Double.IsNaN(_upperRatio));
            LR = AdjustRatio(LR, _panArea.Height, !Double.IsNaN(_lowerRatio));
            SR = AdjustRatio(SR, _panArea.Width, !Double.IsNaN(_sidesRatio));

            // The middle ratios are raised to at least the outer ones, so middle bands never get a
            // negative height.
            MUR = MUR < UR ? UR : MUR;
            MLR = MLR < LR ? LR : MLR;

            //
            // Calculate all of the positions
            //
            double calculatedUpperLimit = _panArea.Y + (_panArea.Height * (1.0 - UR)) + (UR > Epsilon ? 0.0 : _bufferBreadth);
            double calculatedMiddleUpperLimit = _panArea.Y + (_panArea.Height * (1.0 - MUR)) + (MUR > Epsilon ? 0.0 : _bufferBreadth);
            double calculatedMiddleLowerLimit = _panArea.Y + (_panArea.Height * MLR) + (MLR > Epsilon ? 0.0 : -_bufferBreadth);
            double calculatedLowerLimit = _panArea.Y + (_panArea.Height * LR) + (LR > Epsilon ? 0.0 : -_bufferBreadth);
            double calculatedLeftLimit = _panArea.X + (_panArea.Width * SR).IfZero(-_bufferBreadth);
            // The right-hand limits add twice bufferBreadth, while the left-hand ones subtract it
            // once.
            double calculatedRightLimit = _panArea.X + (_panArea.Width * (1.0 - SR)) + (SR > Epsilon ? 0.0 : 2.00 * _bufferBreadth);
            double calculatedPanAreaLeft = _panArea.X - _bufferBreadth;
            double calculatedPanAreaRight = _panArea.X + _panArea.Width + 2.00 * _bufferBreadth;
            double calculatedPanAreaTop = _panArea.Y - _bufferBreadth;
            double calculatedPanAreaBottom = _panArea.Y + _panArea.Height + _bufferBreadth;

            //
            // Create the up and down areas
            //
            if ((UR > Epsilon) || (LR > Epsilon))
            {
                // In horizontal mode with a central width, the up band lies between the side
                // limits; otherwise it spans the buffered width. maxX holds a width, not a
                // coordinate.
                double minX = !_vertical && (calculatedRightLimit - calculatedLeftLimit) > Epsilon ? calculatedLeftLimit : calculatedPanAreaLeft;
                double maxX = !_vertical && (calculatedRightLimit - calculatedLeftLimit) > Epsilon ? calculatedRightLimit - calculatedLeftLimit : calculatedPanAreaRight - calculatedPanAreaLeft;

                Rectangle upRectangle = new Rectangle(
                    minX,
                    calculatedUpperLimit,
                    maxX,
                    calculatedPanAreaBottom - calculatedUpperLimit);

                // The down band is also held to the side limits in vertical mode when the upper
                // limit is not above the lower one; maxYPlus1 holds a width.
                double minXPlus1 = (_vertical && (calculatedUpperLimit - calculatedLowerLimit) < Epsilon) || (!_vertical && (calculatedRightLimit - calculatedLeftLimit) > Epsilon) ? calculatedLeftLimit : calculatedPanAreaLeft;
                double maxYPlus1 = (_vertical && (calculatedUpperLimit - calculatedLowerLimit) < Epsilon) || (!_vertical && (calculatedRightLimit - calculatedLeftLimit) > Epsilon) ? calculatedRightLimit - calculatedLeftLimit : calculatedPanAreaRight - calculatedPanAreaLeft;

                Rectangle downRectangle = new Rectangle(
                    minXPlus1,
                    calculatedPanAreaTop,
                    maxYPlus1,
                    calculatedLowerLimit - calculatedPanAreaTop);

                AddRegion(PanDirection.Up, upRectangle);
                AddRegion(PanDirection.Down, downRectangle);

                // An extra up band fills the gap from the middle-upper limit to the upper limit
                // when the middle ratio exceeds the outer one.
                if (MUR - UR > Epsilon)
                {
                    Rectangle upRectanglePlus1 = new Rectangle(minX, calculatedMiddleUpperLimit, maxX, calculatedUpperLimit - calculatedMiddleUpperLimit);
                    AddRegion(PanDirection.Up, upRectanglePlus1);
                }

                // Likewise, an extra down band fills the gap from the lower limit to the
                // middle-lower limit.
                if (MLR - LR > Epsilon)
                {
                    Rectangle downRectanglePlus1 = new Rectangle(minXPlus1, calculatedLowerLimit, maxYPlus1, calculatedMiddleLowerLimit - calculatedLowerLimit);
                    AddRegion(PanDirection.Down, downRectanglePlus1);
                }
            }

            //
            // Keep the central area as-is
            //
            if ((calculatedMiddleUpperLimit - calculatedMiddleLowerLimit > Epsilon) && (calculatedRightLimit - calculatedLeftLimit > Epsilon))
            {
                Rectangle normRectangle = new Rectangle(calculatedLeftLimit, calculatedMiddleLowerLimit, calculatedRightLimit - calculatedLeftLimit, calculatedMiddleUpperLimit - calculatedMiddleLowerLimit);
                AddRegion(PanDirection.None, normRectangle);
            }

            //
            // Create the left and right areas
            //
            if ((SR > Epsilon) || (SR > Epsilon))
            {
                // Vertical: the strips start at the middle-lower limit when the centre has height,
                // otherwise at the buffered top. Horizontal: they start at the middle-lower limit
                // only when the centre has no width. In both cases they end at the middle-upper
                // limit.
                double minY = ((!_vertical || (calculatedMiddleUpperLimit - calculatedMiddleLowerLimit) > Epsilon) && (_vertical || (calculatedRightLimit - calculatedLeftLimit < Epsilon)) ? calculatedMiddleLowerLimit : calculatedPanAreaTop);
                Rectangle leftRectangle = new Rectangle(calculatedPanAreaLeft, minY, calculatedLeftLimit - calculatedPanAreaLeft, calculatedMiddleUpperLimit - minY);
                Rectangle rightRectangle = new Rectangle(calculatedRightLimit, minY, calculatedPanAreaRight - calculatedRightLimit, calculatedMiddleUpperLimit - minY);

                AddRegion(PanDirection.Left, leftRectangle);
                AddRegion(PanDirection.Right, rightRectangle);
            }
        }

        #endregion
    }
}
