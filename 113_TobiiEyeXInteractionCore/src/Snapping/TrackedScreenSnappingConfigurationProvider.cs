/*
 * Converts fixed millimetre snapping distances into pixels for the screen the eye tracker is
 * currently assigned to. Both properties query the screen provider on every read, so results
 * follow the current tracked screen rather than a cached one.
 */
using Tobii.EyeX.Interaction.TemporaryCommon;

namespace Tobii.EyeX.Interaction.Core.Snapping
{
    /// <summary>
    /// Provides snapping configuration for the tracked screen
    /// </summary>
    public class TrackedScreenSnappingConfigurationProvider : ISnappingConfigurationProvider
    {
        /// <summary>
        /// Both distances are in millimetres and are converted with the screen's horizontal pixel
        /// scale only.
        /// </summary>
        const int MaxSnappingDistanceMm = 30;
        const int SnappingInnerBaseMarginMm = 5;

        private readonly IEyeTrackingScreenProvider _screenProvider;

        /// <summary>
        /// Creates a new instance for <see cref="TrackedScreenSnappingConfigurationProvider"/>.
        /// </summary>
        /// <param name="screenProvider"></param>
        public TrackedScreenSnappingConfigurationProvider(IEyeTrackingScreenProvider screenProvider)
        {
            _screenProvider = screenProvider;
        }
        /// <inheritdoc />
        public double MaxSnappingDistance
        {
            get
            {
                return _screenProvider.TrackedScreen().XPixelsFromMillimeters(MaxSnappingDistanceMm);
            }
        }

        /// <inheritdoc />
        public double SnappingInnerBaseMargin
        {
            get
            {
                return _screenProvider.TrackedScreen().XPixelsFromMillimeters(SnappingInnerBaseMarginMm);
            }
        }
    }
}
