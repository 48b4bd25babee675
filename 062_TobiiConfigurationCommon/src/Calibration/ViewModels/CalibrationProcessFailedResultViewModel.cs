/*
 * Step shown when calibration fails. Activate, Cancel and TryAgain each raise their matching event
 * to subscribers, and Cancel and TryAgain log the user's choice before raising it.
 */
using System;
using Tobii.Configuration.Common.Utils;
using Tobii.Experience.Logging.Abstractions;

namespace Tobii.Configuration.Common.Calibration.ViewModels
{
    public class CalibrationProcessFailedResultViewModel : PropertyChangedBase, Tobii.Configuration.Common.Calibration.ViewModels.IStep
    {
        public event EventHandler Activated;

        public void Activate()
        {
            // The null-conditional call makes raising an event with no subscribers a no-op.
            Activated?.Invoke(this, EventArgs.Empty);
        }
        
        public event EventHandler Canceled;

        public void Cancel()
        {
            this.LogInfo("CalibrationProcessFailedResultViewModel: Cancel");

            Canceled?.Invoke(this, EventArgs.Empty);
        }

        public event EventHandler TriedAgain;

        public void TryAgain()
        {
            this.LogInfo("CalibrationProcessFailedResultViewModel: Try again");

            TriedAgain?.Invoke(this, EventArgs.Empty);
        }
    }
}
