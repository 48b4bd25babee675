/*
 * Holds the state of one highlight rectangle: its interactor and window ids, its bounds in DIU,
 * its margin and its focus type, each raising a change notification when set. It also carries an
 * activation hand-off. Activate stores a callback and raises Activated, and whoever handles that
 * event later calls ActivationAnimationCompleted to run the callback. BorderThickness is computed
 * on each read from the height of the bounds and the height of the tracked screen.
 */
using System;
using System.Collections.Generic;
using System.Windows;
using Tobii.EyeX.Interaction.TemporaryCommon;
using Tobii.EyeX.Interaction.Settings.Configuration;
using Tobii.Tech.NETCommon.Mathematics;
using Rectangle = Tobii.Tech.NETCommon.Mathematics.Rectangle;

namespace Tobii.EyeX.Interaction.Core.ViewModels
{
    public class InteractorViewModel : ObservableBase
    {
        public event EventHandler Activated;

        private readonly IUserSettings _userSettings;
        private readonly IEyeTrackingScreenProvider _trackedScreenProvider;

        private string _interactorId;
        private string _windowId;

        private Rect _diuBounds;
        private Action _activationCallback;
        private Thickness _margin;
        private FocusType _focusType;

        public InteractorViewModel(
            IUserSettings userSettings,
            string interactorId,
            string windowId,
            Rect diuBounds,
            Thickness margin,
            FocusType focusType,
            IEyeTrackingScreenProvider trackedScreenProvider,
            List<Rectangle> occluders = null)
        {
            _userSettings = userSettings;
            _trackedScreenProvider = trackedScreenProvider;
            InteractorId = interactorId;
            DiuBounds = diuBounds;
            Margin = margin;
            FocusType = focusType;
            Occluders = occluders;
            WindowId = windowId;
        }

        public Rect DiuBounds
        {
            get { return _diuBounds; }
            set
            {
                // Setting either DiuBounds or Margin also announces the other, so bindings that
                // combine the two read both again.
                SetProperty(ref _diuBounds, value, "DiuBounds");
                NotifyPropertyChanged("Margin");
            }
        }

        public Thickness Margin
        {
            get { return _margin; }
            set
            {
                SetProperty(ref _margin, value, "Margin");
                NotifyPropertyChanged("DiuBounds");
            }
        }

        public FocusType FocusType
        {
            get { return _focusType; }
            set { SetProperty(ref _focusType, value, "FocusType"); }
        }

        public string InteractorId
        {
            get { return _interactorId; }
            set { SetProperty(ref _interactorId, value, "InteractorId"); }
        }

        public string WindowId
        {
            get { return _windowId; }
            set { SetProperty(ref _windowId, value, "WindowId"); }
        }

        public double BorderThickness
        {
            get
            {
                //Total thickness has been determined by test-users to be more pleasing overall if logarithmic
                double totalThicknessInCm = System.Math.Log(DiuBounds.Height / 500 + 1) * 2.5;

                // A highlight 500 DIU high gives ln(2) × 2.5 ≈ 1.73. On a screen 1080 pixels high,
                // 1080 × 0.003472222… = 3.75, so the border is about 6.5. A height of 0 gives 0.
                return _trackedScreenProvider.TrackedScreen().DeviceBounds.Height * 0.003472222222222222 * totalThicknessInCm;
            }
        }

        public List<Rectangle> Occluders { get; private set; }

        public void Activate(Action activationCallback)
        {
            // The callback is stored before the event is raised, so a handler that completes at
            // once already finds it. It is not cleared afterwards, so each call to
            // ActivationAnimationCompleted runs it again.
            _activationCallback = activationCallback;
            if (Activated != null)
            {
                Activated(this, EventArgs.Empty);
            }
        }

        public void ActivationAnimationCompleted()
        {
            if (_activationCallback != null)
            {
                _activationCallback();
            }
        }
    }
}
