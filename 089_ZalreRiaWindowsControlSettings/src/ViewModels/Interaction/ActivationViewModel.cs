/*
 * Backs the activation settings page by keeping the global keyboard dwell time in milliseconds in
 * step with a slider coefficient, through a NonlinearSliderHelper built from a
 * step-to-milliseconds table. It also maps the look-away option onto the inverted continuous dwell
 * setting. A write to either dwell property runs through the other property's setter and is stored
 * in SettingsProvider. Provider change events are marshalled to the UI thread and fed back into
 * the millisecond property, and the equality checks in both setters end these round trips.
 */
using System.Collections.Generic;
using ZalreRia.EyeAssist.Client.Settings;
using ZalreRia.EyeAssist.Menus;
using ZalreRia.EyeAssist.Settings.Helpers;
using ZalreRia.EyeAssist.Settings.ViewModels.Interaction;
using ZalreRia.SharedComponents.DisplayAreaHandling;
using ZalreRia.SharedComponents.Localization;

namespace ZalreRia.WindowsControl.Settings.ViewModels.Interaction
{
    public sealed class ActivationViewModel : ActivationViewModelBase
    {
        private readonly NonlinearSliderHelper _keyboardDwellSliderHelper;
        private int _keyboardDwellTimeInMs;
        private int _keyboardDwellTimeStep;
        private double _keyboardDwellTimeCoeff;
        private double _minimumKeyboardDwellTimeCoeff;
        private double _maximumKeyboardDwellTimeCoeff;
        private bool _isKeyboardDwellTimeExternallyModified;

        /// <summary>
        /// Maps each slider step to a dwell time in milliseconds. The gaps widen from 75 ms between
        /// steps 1 and 2 to 375 ms between steps 7 and 8, so the slider is finer at short dwell
        /// times, and its keys 1 to 8 match the minimum, maximum and step set in the constructor.
        /// </summary>
        private readonly IDictionary<int, int> _keybaordDwellScale = new Dictionary<int, int>
                                                                     {
                                                                         { 1, 225 }, 
                                                                         { 2, 300 }, 
                                                                         { 3, 425 }, 
                                                                         { 4, 600 }, 
                                                                         { 5, 825 }, 
                                                                         { 6, 1100 }, 
                                                                         { 7, 1425 }, 
                                                                         { 8, 1800 }
                                                                     };

        public ActivationViewModel(string name,
                                   IMenuController menuController,
                                   Dictionary<string, string> tabs,
                                   SettingsProvider settingsProvider,
                                   ILocalizedResources localizedResources,
                                   IEyeTrackedScreenProvider eyeTrackedScreenProvider)
            : base(name, menuController, settingsProvider, eyeTrackedScreenProvider, localizedResources)
        {
            Tabs = tabs;
            MinimumKeyboardDwellTimeCoeff = 1;
            MaximumKeyboardDwellTimeCoeff = 8;
            KeyboardDwellTimeStep = 1;
            // The helper must exist before KeyboardDwellTimeInMs is assigned below, because that
            // setter calls it. If the stored value equals the field's initial 0, the setter
            // returns early and the coefficient stays unset.
            _keyboardDwellSliderHelper = new NonlinearSliderHelper(_keybaordDwellScale);

            KeyboardDwellTimeInMs = SettingsProvider.GlobalKeyboardDwellTime;
            SettingsProvider.GlobalKeyboardDwellTimeChanged += SettingsProviderOnGlobalKeyboardDwellTimeChanged;
        }

        public int KeyboardDwellTimeInMs
        {
            get { return _keyboardDwellTimeInMs; }
            set
            {
                // This guard stops the mutual update with KeyboardDwellTimeCoeff, and it also
                // stops any change event the provider raises for the write two lines down.
                if (_keyboardDwellTimeInMs == value) return;

                _keyboardDwellTimeInMs = value;
                SettingsProvider.GlobalKeyboardDwellTime = _keyboardDwellTimeInMs;
                KeyboardDwellTimeCoeff = _keyboardDwellSliderHelper.ConvertToStep(_keyboardDwellTimeInMs);
                // True when the helper reports the millisecond value as outside its range; it is
                // recomputed on every accepted change.
                IsKeyboardDwellTimeExternallyModified = !_keyboardDwellSliderHelper.IsValueWithinRange(_keyboardDwellTimeInMs);

                NotifyPropertyChanged(() => KeyboardDwellTimeInMs);
            }
        }

        public double KeyboardDwellTimeCoeff
        {
            get { return _keyboardDwellTimeCoeff; }
            set
            {
                if (_keyboardDwellTimeCoeff == value) return;

                // The field is stored before the millisecond setter runs, so when that setter
                // converts back to this same coefficient, the guard above returns instead of
                // recursing.
                _keyboardDwellTimeCoeff = value;
                KeyboardDwellTimeInMs = _keyboardDwellSliderHelper.ConvertToValue(_keyboardDwellTimeCoeff);
                NotifyPropertyChanged(() => KeyboardDwellTimeCoeff);
            }
        }

        public double MinimumKeyboardDwellTimeCoeff
        {
            get { return _minimumKeyboardDwellTimeCoeff; }
            set
            {
                _minimumKeyboardDwellTimeCoeff = value;
                NotifyPropertyChanged(() => MinimumKeyboardDwellTimeCoeff);
            }
        }

        public bool IsKeyboardDwellTimeExternallyModified
        {
            get { return _isKeyboardDwellTimeExternallyModified; }
            set
            {
                _isKeyboardDwellTimeExternallyModified = value;
                NotifyPropertyChanged(() => IsKeyboardDwellTimeExternallyModified);
            }
        }

        public double MaximumKeyboardDwellTimeCoeff
        {
            get { return _maximumKeyboardDwellTimeCoeff; }
            set
            {
                _maximumKeyboardDwellTimeCoeff = value;
                NotifyPropertyChanged(() => MaximumKeyboardDwellTimeCoeff);
            }
        }

        public int KeyboardDwellTimeStep
        {
            get { return _keyboardDwellTimeStep; }
            set
            {
                _keyboardDwellTimeStep = value;
                NotifyPropertyChanged(() => KeyboardDwellTimeStep);
            }
        }

        public bool LookAwayBeforeReselecting
        {
            // Inverted view of ContinuousDwellActivationEnabled: true means continuous dwell
            // activation is off.
            get { return !SettingsProvider.ContinuousDwellActivationEnabled; }
            set
            {
                SettingsProvider.ContinuousDwellActivationEnabled = !value;
                NotifyPropertyChanged("LookAwayBeforeReselecting");
            }
        }

        private void SettingsProviderOnGlobalKeyboardDwellTimeChanged(object sender, SettingsChangedEventArgs<int> settingsChangedEventArgs)
        {
            // Dispatcher.Invoke runs the update synchronously on the UI thread, so bound controls
            // are notified on their own thread. The raising thread waits until the setter,
            // including its write back to SettingsProvider, has finished.
            System.Windows.Application.Current.Dispatcher.Invoke(() => { KeyboardDwellTimeInMs = settingsChangedEventArgs.NewValue; });
        }
    }
}
