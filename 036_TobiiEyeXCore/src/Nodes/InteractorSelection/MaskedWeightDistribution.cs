using Tobii.Tech.NETCommon.Mathematics;
using Tobii.EyeX.Framework;

namespace Tobii.EyeX.Core.Nodes.InteractorSelection
{
    /// <summary>
    /// A flat distribution that only weighs the points whose mask cell is set. The mask grid is
    /// laid over the mask bounds, or over the interactor bounds when there are none.
    /// </summary>
    public class MaskedWeightDistribution : FlatMinimumSizeAdjustingInteractorWeightDistribution
    {
        private readonly Rectangle _maskBounds;
        private readonly IMask _mask;

        public MaskedWeightDistribution(Rectangle interactorBoundingBox, Rectangle? maskBounds, IMask mask, double patternAreaRadius)
            : base(interactorBoundingBox, patternAreaRadius)
        {
            _maskBounds = maskBounds ?? interactorBoundingBox;
            _mask = mask;
        }

        public override double SampleWeightAtPoint(double x, double y, bool interactorContainsPoint)
        {
            return IsMasked(x, y) ? base.SampleWeightAtPoint(x, y, interactorContainsPoint) : 0.0;
        }

        public override bool IsSolidWeightDistribution => false;

        private bool IsMasked(double x, double y)
        {
            if (_mask?.Data == null || _mask.ColumnCount <= 0 || _mask.RowCount <= 0 || _maskBounds.Width <= 0 || _maskBounds.Height <= 0)
            {
                return false;
            }

            var column = (int)((x - _maskBounds.X) / _maskBounds.Width * _mask.ColumnCount);
            var row = (int)((y - _maskBounds.Y) / _maskBounds.Height * _mask.RowCount);
            if (x < _maskBounds.X || y < _maskBounds.Y || column >= _mask.ColumnCount || row >= _mask.RowCount)
            {
                return false;
            }

            var index = row * _mask.ColumnCount + column;
            return index < _mask.Data.Length && _mask.Data[index] != 0;
        }
    }
}
