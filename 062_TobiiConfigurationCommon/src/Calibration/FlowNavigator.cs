/*
 * Tracks which of a fixed list of calibration steps is active, with none active until Start
 * selects the first, and lets callers jump to the first step of a given type. Every index change
 * notifies listeners of both the index and the derived current step, then logs them.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Globalization;
using Tobii.Configuration.Common.Calibration.ViewModels;
using Tobii.Configuration.Common.Utils;
using Tobii.Experience.Logging.Abstractions;

namespace Tobii.Configuration.Common.Calibration
{
    // Controls the flow of the calibration routine

    public class FlowNavigator : PropertyChangedBase
    {
        /// <summary>
        /// A value of -1 means no step is active yet.
        /// </summary>
        private int _currentStepIndex;        

        public FlowNavigator(IStep[] steps)
        {
            _currentStepIndex = -1;

            Steps = new List<IStep>(steps);
        }

        public IStep CurrentStep
        {
            get
            {
                // Before Start, this returns null instead of indexing the list with -1.
                if (CurrentStepIndex == -1) return null;

                return Steps[CurrentStepIndex];
            }
        }

        public int CurrentStepIndex
        {
            get { return _currentStepIndex; }
            private set
            {
                _currentStepIndex = value;
                NotifyPropertyChanged(() => CurrentStepIndex);
                // CurrentStep is computed from the index, so it needs its own notification.
                NotifyPropertyChanged(() => CurrentStep);
                this.LogInfo(String.Format(CultureInfo.InvariantCulture, "Flow navigator: step - {0}, index - {1} activated", CurrentStep, CurrentStepIndex));
            }
        }

        public IList<IStep> Steps { get; private set; }

        public void Start()
        {
            // This expects at least one step, because the log line reads Steps[0].
            CurrentStepIndex = 0;
        }

        public void GoToStep<T>() where T : IStep
        {
                // If several steps match T, including derived types, the earliest in the list
                // wins.
                T routine = Steps.OfType<T>().FirstOrDefault();
                if (routine == null) throw new ArgumentException(String.Format(CultureInfo.CurrentCulture, "Can not go to step - {0}", typeof(T)));

                CurrentStepIndex = Steps.IndexOf(routine);
        }
    }
}
