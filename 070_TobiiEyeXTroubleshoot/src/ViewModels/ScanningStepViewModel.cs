/*
 * Wraps one scanning step and its progress type for display. The description comes from the step's
 * display name, and the wrapper flags the steps that stop error listing on the scan page.
 */
using System.Collections.Generic;
using Caliburn.Micro;
using Castle.Core.Internal;
using Tobii.EyeX.Troubleshoot.Extensions;
using Tobii.EyeX.Troubleshoot.Scanning.Helpers;

namespace Tobii.EyeX.Troubleshoot.ViewModels
{
    public class ScanningStepViewModel : PropertyChangedBase
    {
        private string _statusText;
        public string Description { get; set; }

        public string StatusText
        {
            get { return _statusText; }
            set
            {
                _statusText = value;
                NotifyOfPropertyChange(()=>DisplayedValue);
            }
        }

        public ScanningSteps ScanningStep { get; }
        public ProgressInfoType Type { get; set; }

        /// <summary>
        /// This is false when the step has no display name, and the scan page then leaves its step
        /// text unchanged.
        /// </summary>
        public bool HasTranslation => !Description.IsNullOrEmpty();

        public bool IsBreakingStep => _breakingSteps.Contains(ScanningStep);

        /// <summary>
        /// When StatusText is set, it replaces the description in the displayed value.
        /// </summary>
        public string DisplayedValue => StatusText.IsNullOrEmpty() ? Description : StatusText;

        private List<ScanningSteps> _breakingSteps = new List<ScanningSteps>(){ScanningSteps.FindTrackers, ScanningSteps.ListTrackers};

        public ScanningStepViewModel(ScanningSteps step, ProgressInfoType type)
        {
            Description = step.GetDisplayName();
            ScanningStep = step;
            Type = type;
        }

    }
}
