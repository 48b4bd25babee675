/*
 * Holds the four commands offered by the first troubleshooter step. They are assigned by the
 * owner, which decides where each one leads.
 */
using System.Windows.Input;

namespace Tobii.EyeX.Diagnostics.ViewModels
{
    public class ProblemViewModel : AbstractDiagnoseStepViewModel
    {
        public ICommand CollectDataCommand { get; set; }
        public ICommand CannotGetTrackerUpAndRunningCommand { get; set; }
        public ICommand AccuracyAndPrecisionCommand { get; set; }
        public ICommand DetectionProblemCommand { get; set; }
    }
}
