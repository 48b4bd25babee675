/*
 * Holds the screen-plane setup step's state: two line positions as fractions of the monitor width,
 * the tracker bounds derived from them, and visibility flags for the intro, setup line, camera and
 * display navigation. Assigning MovingLinesScreenPlaneSetup seeds the lines. The line setters
 * first enforce the 0.05 gap and then clamp to 0.02 and 0.98, announcing WidthNormalized,
 * TrackerLeft and TrackerWidth each time. Apply records the final positions and raises Completed
 * with the camera chosen in CameraSelectViewModel.
 */
using System;
using System.Linq.Expressions;
using Tobii.Configuration.Common.Utils;
using Tobii.Experience.Logging.Abstractions;
using Tobii.Experience.Logging.Abstractions.Statistics;
using Tobii.Experience.Streaming.Domain.CommandInterfaces.CameraSelection;

namespace Tobii.Configuration.MonitorMapping.ViewModels
{
    public class ScreenPlaneSetupViewModel : PropertyChangedBase
    {
        /// <summary>
        /// Carries the camera selected at the moment Apply is called.
        /// </summary>
        public virtual event EventHandler<ICamera> Completed;

        /// <summary>
        /// These limits and the gap below are fractions of the monitor width, from 0 to 1.
        /// </summary>
        public const double MinRelativeLinePosition = 0.02;
        public const double MaxRelativeLinePosition = 0.98;
        public const double MinRelativeDistanceBetweenLines = 0.05;

        private readonly IStatisticsRecorder _statisticsRecorder;
        private double _leftLineXNormalized;
        private double _rightLineXNormalized;
        private MovingLinesScreenPlaneSetup _movingLinesScreenPlaneSetup;
        private bool _hasPreviousDisplay;
        private bool _hasNextDisplay;
        private bool _showIntro;
        private bool _lineIsOnSide;
        private EyeTrackerModel _displayedEyeTrackerModel;

        public DisplaySetupLineHandleViewModel LeftLine { get; private set; }
        public DisplaySetupLineHandleViewModel RightLine { get; private set; }

        public ScreenPlaneSetupViewModel(
            IStatisticsRecorder statisticsRecorder, 
            CameraSelectViewModel cameraSelectViewModel,
            DuplicatedMonitorSelectViewModel duplicatedMonitorSelectViewModel)
        {
            _statisticsRecorder = statisticsRecorder;

            CameraSelectViewModel = cameraSelectViewModel;
            DuplicatedMonitorSelectViewModel = duplicatedMonitorSelectViewModel;

            LeftLine = new DisplaySetupLineHandleViewModel();
            RightLine = new DisplaySetupLineHandleViewModel();
            FadeInBackground = true;
        }

        /// <summary>
        /// No equality check, so every assignment re-announces the model and the three flags that
        /// depend on it.
        /// </summary>
        public EyeTrackerModel DisplayedEyeTrackerModel
        {
            get { return _displayedEyeTrackerModel; }
            set
            {
                _displayedEyeTrackerModel = value;
                NotifyPropertyChanged(() => DisplayedEyeTrackerModel);
                NotifyPropertyChanged(() => ShowSetupLine);
                NotifyPropertyChanged(() => ShowCamera);
                NotifyPropertyChanged(() => ShowCameraSelect);
            }
        }

        public bool ShowIntro
        {
            get { return _showIntro; }
            set
            {
                if (value == _showIntro) return;
                _showIntro = value;
                NotifyPropertyChanged(() => ShowIntro);
                NotifyPropertyChanged(() => ShowSetupLine);
            }
        }

        public bool ShowCameraSelect
        {
            // Forwarded to the child view model; no change notification is raised from here.
            get => CameraSelectViewModel.ShowCameraSelect;
            set => CameraSelectViewModel.ShowCameraSelect = value;
        }

        public virtual CameraSelectViewModel CameraSelectViewModel { get; private set; }

        public virtual DuplicatedMonitorSelectViewModel DuplicatedMonitorSelectViewModel { get; private set; }

        public bool ShowSetupLine
        {
            // The setup line is hidden during the intro and for the Awareness model, which shows
            // the camera instead.
            get { return !ShowIntro && _displayedEyeTrackerModel != EyeTrackerModel.Awareness; }
        }

        public bool ShowCamera
        {
            get { return _displayedEyeTrackerModel == EyeTrackerModel.Awareness; }
        }

        public bool FadeInBackground { get; set; }

        public virtual bool HasPreviousDisplay
        {
            get { return _hasPreviousDisplay; }
            set
            {
                if (value == _hasPreviousDisplay)
                {
                    return;
                }
                _hasPreviousDisplay = value;
                NotifyPropertyChanged(() => HasPreviousDisplay);
                NotifyPropertyChanged(() => HasOtherDisplay);
            }
        }

        public virtual bool HasNextDisplay
        {
            get { return _hasNextDisplay; }
            set
            {
                if (value == _hasNextDisplay)
                {
                    return;
                }
                _hasNextDisplay = value;
                NotifyPropertyChanged(() => HasNextDisplay);
                NotifyPropertyChanged(() => HasOtherDisplay);
            }
        }

        /// <summary>
        /// Has no setter; the two display setters announce it.
        /// </summary>
        public bool HasOtherDisplay => HasNextDisplay || HasPreviousDisplay;

        public MovingLinesScreenPlaneSetup MovingLinesScreenPlaneSetup
        {
            get { return _movingLinesScreenPlaneSetup; }
            set
            {
                _movingLinesScreenPlaneSetup = value;
                // Resetting to the full width before applying the new values keeps the old lines
                // out of the gap checks. For example, with old lines at 0.6 and 0.7, a new left of
                // 0.8 would be pulled back to 0.65 against the old right; after the reset it is
                // kept, and a new right of 0.9 is also kept.
                _leftLineXNormalized = 0.0;
                _rightLineXNormalized = 1.0;
                LeftLineXNormalized = _movingLinesScreenPlaneSetup.LeftLineRelativePosition;
                RightLineXNormalized = _movingLinesScreenPlaneSetup.RightLineRelativePosition;
            }
        }

        public double LeftLineXNormalized
        {
            get { return _leftLineXNormalized; }
            set
            {
                var newLeftLine = value;
                // The gap is enforced first and the minimum second, so the minimum wins. With
                // right at 0.5, a left of 0.48 becomes 0.45; with right at 0.05, any left ends up
                // at 0.02.
                if (RightLineXNormalized - newLeftLine < MinRelativeDistanceBetweenLines)
                {
                    newLeftLine = RightLineXNormalized - MinRelativeDistanceBetweenLines;
                }

                if (newLeftLine < MinRelativeLinePosition)
                {
                    newLeftLine = MinRelativeLinePosition;
                }

                _leftLineXNormalized = newLeftLine;
                // Announced on every assignment, even when the value did not change.
                NotifyPropertyChanged(() => LeftLineXNormalized);
                NotifyPropertyChanged(() => WidthNormalized);
                NotifyPropertyChanged(() => TrackerLeft);
                NotifyPropertyChanged(() => TrackerWidth);
            }
        }

        public double RightLineXNormalized
        {
            get { return _rightLineXNormalized; }
            set
            {
                var newRightLine = value;
                // Mirror of the left setter, with the maximum winning. With left at 0.95, a right
                // of 0.5 becomes 1.0 and then 0.98, leaving a gap of only 0.03.
                if (newRightLine - LeftLineXNormalized < MinRelativeDistanceBetweenLines)
                {
                    newRightLine = LeftLineXNormalized + MinRelativeDistanceBetweenLines;
                }

                if (newRightLine > MaxRelativeLinePosition)
                {
                    newRightLine = MaxRelativeLinePosition;
                }

                _rightLineXNormalized = newRightLine;
                NotifyPropertyChanged(() => RightLineXNormalized);
                NotifyPropertyChanged(() => WidthNormalized);
                NotifyPropertyChanged(() => TrackerLeft);
                NotifyPropertyChanged(() => TrackerWidth);
            }
        }

        public bool LineIsOnSide
        {
            get { return _lineIsOnSide; }
            set
            {
                // No equality check; every assignment re-announces the tracker bounds.
                _lineIsOnSide = value;
                NotifyPropertyChanged(() => LineIsOnSide);
                NotifyPropertyChanged(() => TrackerLeft);
                NotifyPropertyChanged(() => TrackerWidth);
            }
        }

        public double WidthNormalized
        {
            get { return RightLineXNormalized - LeftLineXNormalized; }
        }

        /// <summary>
        /// Left position normalized, including tracker width
        /// </summary>
        public double TrackerLeft
        {
            get
            {
                // On the side, the tracker spans exactly the space between the lines.
                if (LineIsOnSide) return LeftLineXNormalized;
                // Otherwise the lines mark an inner span and the tracker extends equally past
                // both. For example, lines at 0.4 and 0.6 with proportion 1.5 give 0.4 − 0.2 × 0.5
                // / 2 = 0.35, and TrackerWidth gives 0.3.
                return LeftLineXNormalized - WidthNormalized * (EyeTrackerToLineWidthProportion - 1) / 2.0;
            }
        }

        /// <summary>
        /// Width normalized, including tracker width
        /// </summary>
        public double TrackerWidth
        {
            get
            {
                if (LineIsOnSide) return WidthNormalized;
                return WidthNormalized * EyeTrackerToLineWidthProportion;
            }
        }

        /// <summary>
        /// Changing this raises no notification, so TrackerLeft and TrackerWidth refresh only on a
        /// later line or side change.
        /// </summary>
        public double EyeTrackerToLineWidthProportion { get; set; }

        public void Apply()
        {
            _statisticsRecorder.Record("display.setup.completed", _leftLineXNormalized, _rightLineXNormalized);
            // The selected camera's value is read even when no handler is subscribed.
            Completed?.Invoke(this, CameraSelectViewModel.SelectedItem.Value);
        }

        public void DisplaySelected()
        {
            _statisticsRecorder.Record("display.setup.displayselected");
            // Leaving the intro also shows the setup line for models other than Awareness.
            ShowIntro = false;
        }
    }
}
