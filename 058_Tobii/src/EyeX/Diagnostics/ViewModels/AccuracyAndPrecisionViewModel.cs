using System.Windows.Input;

namespace Tobii.EyeX.Diagnostics.ViewModels
{
    /// <summary>
    /// Screen for accuracy and precision problems: test the eye tracking or check the eye position (while tracking),
    /// or go on to data collection.
    /// </summary>
    public class AccuracyAndPrecisionViewModel : AbstractDiagnoseStepViewModel
    {
        private bool _canTestEyeTracking;
        private bool _canShowEyePositioning;

        public ICommand CollectDataCommand { get; set; }

        public bool CanTestEyeTracking
        {
            get { return _canTestEyeTracking; }
            set { Set(ref _canTestEyeTracking, value); }
        }

        public bool CanShowEyePositioning
        {
            get { return _canShowEyePositioning; }
            set { Set(ref _canShowEyePositioning, value); }
        }
    }
}
