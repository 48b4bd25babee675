using System.Windows.Input;

namespace Tobii.EyeX.Diagnostics.ViewModels
{
    /// <summary>
    /// Asks whether eye images go into the support package (only offered when the tracker can give them).
    /// </summary>
    public class ConfirmationViewModel : AbstractDiagnoseStepViewModel
    {
        private bool _canCollectImageData;

        public ICommand AcceptCommand { get; set; }

        public ICommand AcceptWithImagesCommand { get; set; }

        public bool CanCollectImageData
        {
            get { return _canCollectImageData; }
            set { Set(ref _canCollectImageData, value); }
        }
    }
}
