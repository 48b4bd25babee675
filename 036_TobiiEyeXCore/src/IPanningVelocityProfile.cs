namespace Tobii.EyeX.Core
{
    internal interface IPanningVelocityProfile
    {
        /// <summary>
        /// Get the panning velocity correspoding to a position
        /// </summary>
        /// <param name="positionMm">Actual position in mm.</param>
        /// <param name="lowerBoundMm">Lower bound of the position.</param>
        /// <param name="upperBoundMm">Upper bound of the position.</param>
        /// <returns>Panning velocity in mm/s.</returns>
        double GetPanningVelocityMmPerSecond(double positionMm, double lowerBoundMm, double upperBoundMm);
    }
}
