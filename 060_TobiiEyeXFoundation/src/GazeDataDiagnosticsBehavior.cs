/*
 * Builds a gaze-data-diagnostics behavior whose data is a property bag of five named values:
 * validity, fixation and saccade flags, noise and quality. The private constructor fixes the
 * behavior type, so Create is the way to obtain one.
 */
using Tobii.EyeX.Common.PropertyBag;
using Tobii.Interaction.Framework;

namespace Tobii.EyeX.Foundation
{
    public class GazeDataDiagnosticsBehavior : Behavior
    {
        private GazeDataDiagnosticsBehavior() : base(BehaviorType.GazeDataDiagnostics)
        {
        }

        public static GazeDataDiagnosticsBehavior Create(bool isValid, bool inFixation, bool inSaccade, double noise, double quality)
        {
            GazeDataDiagnosticsBehavior behavior = new GazeDataDiagnosticsBehavior();
            PropertyBagBuilder builder = new PropertyBagBuilder();
            builder.Add("IsValid", isValid);
            builder.Add("InFixation", inFixation);
            builder.Add("InSaccade", inSaccade);
            builder.Add("Noise", noise);
            builder.Add("Quality", quality);
            behavior.Data = builder.Build();
            return behavior;
        }
    }
}
