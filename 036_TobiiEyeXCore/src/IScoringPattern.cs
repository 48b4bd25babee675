namespace Tobii.EyeX.Core
{
    /// <summary>
    /// Scoring pattern.
    /// </summary>
    internal interface IScoringPattern
    {
        /// <summary>
        /// Areas with weights, used together with Radius to score a pattern.
        /// </summary>
        WeightedArea[] WeightedAreas { get; }
        double Radius { get; }
    }
}
