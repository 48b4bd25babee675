using System.Windows.Input;

namespace Tobii.EyeX.Diagnostics.ViewModels
{
    /// <summary>
    /// Screen for a tracker that does not start; its only action leads to data collection.
    /// </summary>
    public class CannotGetTheTrackerUpAndRunningViewModel : AbstractDiagnoseStepViewModel
    {
        public ICommand CollectDataCommand { get; set; }
    }
}
