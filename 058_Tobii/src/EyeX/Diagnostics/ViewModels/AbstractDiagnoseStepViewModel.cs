using Tobii.Configuration.Common.Utils;

namespace Tobii.EyeX.Diagnostics.ViewModels
{
    /// <summary>
    /// One screen of the troubleshooting wizard; the screen shown is the active one.
    /// </summary>
    public abstract class AbstractDiagnoseStepViewModel : PropertyChangedBase
    {
        private bool _active;

        public bool Active
        {
            get { return _active; }
            set { Set(ref _active, value); }
        }
    }
}
