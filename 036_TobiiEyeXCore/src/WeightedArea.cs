using Tobii.Tech.NETCommon.Mathematics;

namespace Tobii.EyeX.Core
{
    /// <summary>
    /// Represents a weighted graphical area, used by <see cref="ScoringPatternBase"/>.
    /// </summary>
    internal struct WeightedArea
    {
        // ReSharper disable once NotAccessedField.Global
        // ReSharper disable once InconsistentNaming
        public Vector2 Center;

        // ReSharper disable once NotAccessedField.Global
        // ReSharper disable once InconsistentNaming
        public double Area;

        // ReSharper disable once NotAccessedField.Global
        // ReSharper disable once InconsistentNaming
        public double Weight;

        /// <summary>
        /// This is the cached product of area and weight
        /// </summary>
        // ReSharper disable once NotAccessedField.Global
        // ReSharper disable once InconsistentNaming
        public double WeightTimesArea;

        public WeightedArea(Vector2 center, double area, double weight)
        {
            Center = center;
            Area = area;
            Weight = weight;
            WeightTimesArea = area * weight;
        }
    }
}
