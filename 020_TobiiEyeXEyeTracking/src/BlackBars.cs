using Tobii.EyeX.Config;
using Tobii.EyeX.EyeTracking.StateComponents;
using Tobii.Experience.Logging.Abstractions;
using Tobii.Experience.Streaming.Domain.Streams.Device.DisplayArea;
using Tobii.Tech.NETCommon.Mathematics;

namespace Tobii.EyeX.EyeTracking
{
    /// <summary>
    /// Rescales a tracker display area whose aspect ratio no longer matches the screen's current
    /// ratio. It uses a monitor video mode whose ratio matches the area's to size the bars.
    /// </summary>
    public class BlackBars
    {
        public BlackBars(IMonitorInfoProvider monitorInfoProvider)
        {
            _monitorInfoProvider = monitorInfoProvider ?? throw new System.NullReferenceException();
        }

        /// <summary>
        /// Adjust the supplied <paramref name="displayArea" /> to be adjusted to the aspect ratio of the screen.
        /// The supplied <paramref name="displayArea" /> will be modified when this method returns True.
        /// </summary>
        /// <param name="screenInformation">
        /// Information about the screen for which the <paramref name="displayArea" /> is defined. Should at minimum include instanceId, nativeAspectRatio and aspectRatio
        /// </param>
        /// <param name="trackerMountingGeometry">The tracker mounting geometry that was used when creating the <paramref name="displayArea" />.</param>
        /// <param name="displayArea">The display are to be adjusted.</param>
        /// <returns>Returns True if the display area has been modified, otherwise False.</returns>
        public bool AdjustDisplayArea(ScreenInformation screenInformation, EyetrackerMountingGeometry trackerMountingGeometry, ref Parallelogram3 displayArea)
        {
            // Invalid input returns false and leaves displayArea untouched. No exception is thrown
            // for a null argument here.
            if (screenInformation?.InstanceId == null || displayArea == null || trackerMountingGeometry == null)
            {
                this.LogWarning("Black bars adaption cancelled due to non-valid input arguments");
                return false;
            }

            #region Get & verify supplied aspect ratios

            // Verify native ratio
            double nativeRatio = screenInformation.NativeAspectRatio;
            if (nativeRatio <= 0)
            {
                this.LogWarning("Black bars adaption cancelled due to native aspect ratio being zero or negative");
                return false;
            }

            // Verify current ratio
            double currentRatio = screenInformation.AspectRatio;
            if (currentRatio <= 0)
            {
                this.LogWarning("Black bars adaption cancelled due to current aspect ratio being zero or negative");
                return false;
            }

            // Verify display area
            if (displayArea == Parallelogram3.Empty)
            {
                this.LogWarning("Black bars adaption cancelled due to supplied display area being empty");
                return false;
            }

            #endregion

            var displayAreaPara = displayArea.ToDisplayArea();
            DisplayArea adjustedDisplayArea = null;

            // Only a gap above 0.1 triggers work. For example, an area of 1.78 on a current ratio
            // of 1.6 differs by 0.18. A null conversion also falls through to the false result
            // below.
            if (displayAreaPara != null && System.Math.Abs(displayAreaPara.AspectRatio() - currentRatio) > 0.1)
            {
                // Try match video mode with native aspect ratio
                if (_monitorInfoProvider.FindVideoModeMatchingAspectRatio(screenInformation.InstanceId.InstanceId, displayAreaPara.AspectRatio(), 0.1, out Size matchedVideoMode))
                {
                    this.LogInfo("Black bars adaption detected display area aspect ratio that matches another video mode.");

                    // A zero-height mode gives a ratio of 0, which is rejected next instead of
                    // dividing by zero.
                    double ratioWithoutBlackBars = matchedVideoMode.Height > 0d ? matchedVideoMode.Width / matchedVideoMode.Height : 0d;
                    if (ratioWithoutBlackBars <= 0)
                    {
                        this.LogWarning("Black bars adaption cancelled matched video mode aspect ratio was 0.0.");
                        return false;
                    }

                    Vector2 scale = Vector2.One;

                    var mountingGeometry = trackerMountingGeometry.ToDisplayAreaGeometry();

                    // Adjust for black bars
                    var blackBarsWidth = ratioWithoutBlackBars - nativeRatio;
                    // First factor: matched mode against native panel. Matched 1.6 with native
                    // 1.778 gives -0.178, so X scales by 1.778 / 1.6 ≈ 1.11. Matched 1.778 with
                    // native 1.6 gives +0.178, so Y scales by about 1.11. Gaps within ±0.1 leave
                    // the axis at 1.
                    if (blackBarsWidth < -0.1)
                    {
                        // Hole around mount geometry, adjust with reverse black bars
                        scale.X *= nativeRatio / ratioWithoutBlackBars;
                    }
                    else if (blackBarsWidth > 0.1)
                    {
                        // Black bars, adjust with black bars
                        scale.Y *= ratioWithoutBlackBars / nativeRatio;
                    }

                    // Adjust for dynamic custom resolution
                    var deltaCurrentRatio = currentRatio - nativeRatio;
                    // Second factor: current against native, multiplied onto the first. Current
                    // 1.6 with native 1.778 gives -0.178, so X is multiplied by 1.6 / 1.778 ≈ 0.9.
                    // The two X factors can cancel back to 1.
                    if (deltaCurrentRatio < -0.1)
                    {
                        // Hole around mount geometry, adjust with reverse black bars
                        scale.X *= currentRatio / nativeRatio;
                    }
                    else if (deltaCurrentRatio > 0.1)
                    {
                        // Black bars, adjust with black bars
                        scale.Y *= nativeRatio / currentRatio;
                    }

                    // Apply area adjustments
                    if (scale != Vector2.One)
                    {
                        // If both gaps were within 0.1, scale stays One, nothing is built, and the
                        // method returns false.
                        adjustedDisplayArea = DisplayAreaUtils.ScaleDisplayArea(displayAreaPara, mountingGeometry, scale);
                    }
                }
            }

            // Also reached when the ratios already agree or no video mode matches.
            if (adjustedDisplayArea == null)
            {
                this.LogInfo($"Black bars adaption did not adjust display area {displayArea}");
                return false;
            }

            this.LogInfo($"Black bars adaption computed adjusted display area: {adjustedDisplayArea} based on {displayArea}");

            // Three corners fix a parallelogram, so TopLeft, TopRight and BottomLeft are all that
            // is written back.
            displayArea.TopLeft = adjustedDisplayArea.TopLeft;
            displayArea.TopRight = adjustedDisplayArea.TopRight;
            displayArea.BottomLeft = adjustedDisplayArea.BottomLeft;

            return true;
        }

        private readonly IMonitorInfoProvider _monitorInfoProvider;
    }
}
