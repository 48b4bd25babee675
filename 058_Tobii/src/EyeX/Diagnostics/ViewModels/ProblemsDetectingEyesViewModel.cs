/*
 * Holds the single command this step offers for starting data collection.
 */
using System.Windows.Input;

namespace Tobii.EyeX.Diagnostics.ViewModels
{
    public class ProblemsDetectingEyesViewModel : AbstractDiagnoseStepViewModel
    {
        public ICommand CollectDataCommand { get; set; }
    }
}
