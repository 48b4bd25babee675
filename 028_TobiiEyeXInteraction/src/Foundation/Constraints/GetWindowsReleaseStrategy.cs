/*
 * Compares the running OS build number with a threshold.
 */
using System;
using Tobii.EyeX.Interaction.Foundation.Settings;

namespace Tobii.EyeX.Interaction.Foundation.Constraints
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
            // Strictly greater: on build 19045, a threshold of 19044 gives true but a threshold of
            // 19045 gives false.
            return Environment.OSVersion.Version.Build > buildThreashold;
        }
    }
}
