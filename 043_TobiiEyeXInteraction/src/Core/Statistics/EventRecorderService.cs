using System.Threading.Tasks;
using Tobii.EyeX.Interaction.Foundation;
using Tobii.EyeX.Interaction.Foundation.Settings;
using Tobii.EyeX.Interaction.Foundation.Settings.EventRecorder;
using Tobii.EyeX.Interaction.Settings.Framework;
using Tobii.Experience.Logging.Abstractions.Statistics;

namespace Tobii.EyeX.Interaction.Core.Statistics
{
    /// <summary>
    /// While the event recorder setting is on, hands the statistics recorder to EventRecorder and
    /// lets through the keys its settings enable; halted, nothing is recorded.
    /// </summary>
    public class EventRecorderService : RunnableBase
    {
        private readonly IExtendedSettings _settings;
        private readonly IStatisticsRecorder _statisticsRecorder;

        public EventRecorderService(IExtendedSettings settings, IStatisticsRecorder statisticsRecorder)
        {
            _settings = settings;
            _statisticsRecorder = statisticsRecorder;
        }

        protected override string FeatureName => "Event recorder";

        protected override Task OnRun()
        {
            _settings.SettingsUpdated += OnSettingsUpdated;
            UpdateKeyStates();
            EventRecorder.Recorder = _statisticsRecorder;
            return Task.CompletedTask;
        }

        protected override Task OnHalt()
        {
            _settings.SettingsUpdated -= OnSettingsUpdated;
            EventRecorder.Recorder = null;
            return Task.CompletedTask;
        }

        private Task OnSettingsUpdated(object sender, SettingsUpdatedEventArgs e)
        {
            UpdateKeyStates();
            return Task.CompletedTask;
        }

        private void UpdateKeyStates()
        {
            EventRecorderSettings settings = _settings.EventRecorder;
            var keys = EventRecorder.KeyEnabledState;
            keys[EventRecorderKey.ScreenTracked] = settings.ScreenTracked;
            keys[EventRecorderKey.MouseMove] = settings.MouseMove;
            keys[EventRecorderKey.MouseDown] = settings.MouseDownUp;
            keys[EventRecorderKey.MouseUp] = settings.MouseDownUp;
            keys[EventRecorderKey.GazeLightlyFiltered] = settings.GazeLightlyFiltered;
            keys[EventRecorderKey.GazeFixationSensitive] = settings.GazeFixationSensitive;
            keys[EventRecorderKey.EyesPosition] = settings.EyesPosition;
            keys[EventRecorderKey.InteractorsFocused] = settings.InteractorsFocused;
            keys[EventRecorderKey.FeedbackGood] = settings.FeedbackGood;
            keys[EventRecorderKey.FeedbackBad] = settings.FeedbackBad;
        }
    }
}
