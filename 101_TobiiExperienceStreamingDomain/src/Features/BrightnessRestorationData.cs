using System.Collections.Generic;

namespace Tobii.Experience.Streaming.Domain.Features
{
    /// <summary>
    /// The brightness each screen (by device name) is to be restored to after dimming, kept in
    /// the user settings between runs.
    /// </summary>
    public class BrightnessRestorationData : Dictionary<string, double>
    {
        public BrightnessRestorationData()
        {
        }

        public BrightnessRestorationData(IDictionary<string, double> restorePoints) : base(restorePoints)
        {
        }
    }
}
