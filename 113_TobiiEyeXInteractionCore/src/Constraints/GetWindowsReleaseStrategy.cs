/*
 * Reports whether the running Windows build number exceeds a given threshold.
 */
using System;
using Tobii.EyeX.Interaction.Core.Settings;

namespace Tobii.EyeX.Interaction.Core.Constraints
{
    public class GetWindowsReleaseStrategy
    {
        private readonly IExtendedSettings _settings;

        public GetWindowsReleaseStrategy(IExtendedSettings settings)
        {
            _settings = settings;
        }

        public bool IsWindowsReleaseHigher(int buildThreashold)
        {
            // The comparison is strictly greater, so a build equal to the threshold returns false.
            return Environment.OSVersion.Version.Build > buildThreashold;
        }
    }
}
