using System.Threading.Tasks;
using Tobii.EyeX.Interaction.Core.Statistics;
using Tobii.EyeX.Interaction.Foundation;
using Tobii.Experience.Logging.Abstractions.Statistics;
using Tobii.Experience.Streaming.Domain.Features;

namespace Tobii.EyeX.Interaction.Modules.FoveatedPrivacy
{
    /// <summary>
    /// Starts the streaming API's privacy lens while the feature runs and stops it on halt.
    /// </summary>
    public class FoveatedPrivacyFeature : RunnableBase
    {
        private readonly IFoveatedPrivacyFeature _foveatedPrivacyFeature;
        private readonly IStatisticsRecorder _statisticsRecorder;

        public FoveatedPrivacyFeature(IFoveatedPrivacyFeature foveatedPrivacyFeature, IStatisticsRecorder statisticsRecorder)
        {
            _foveatedPrivacyFeature = foveatedPrivacyFeature;
            _statisticsRecorder = statisticsRecorder;
        }

        protected override string FeatureName => "Foveated privacy";

        protected override async Task OnRun()
        {
            await _foveatedPrivacyFeature.Start();
            _statisticsRecorder.Record(EyeXInteractionStatisticsKeys.FoveatedPrivacy.Enabled);
        }

        protected override async Task OnHalt()
        {
            await _foveatedPrivacyFeature.Stop();
            _statisticsRecorder.Record(EyeXInteractionStatisticsKeys.FoveatedPrivacy.Disabled);
        }
    }
}
