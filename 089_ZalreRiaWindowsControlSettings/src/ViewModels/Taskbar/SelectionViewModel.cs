/*
 * Backs a menu page that previews primary, secondary and tertiary selection animations under gaze,
 * and edits the secondary and tertiary selection switches and the global activation method. The
 * three gaze commands all lead into OnAnimationHasGazeChanged, which sets the shared path,
 * visibility, playing and current-selection state that bindings read. ResetAnimations clears that
 * state whenever the menu is left or hidden. The two enable switches have no fields of their own
 * and go straight to the SettingsProvider. The activation method is cached, turned from None into
 * DwellControl, and written back to the provider on every set, including updates that arrive
 * through the provider's change event.
 */
using ZalreRia.WindowsControl.Settings.Models;
using ZalreRia.EyeAssist.Client.Interaction;
using ZalreRia.EyeAssist.Client.Settings;
using ZalreRia.EyeAssist.Menus;
using ZalreRia.EyeAssist.Menus.MenuItems;
using ZalreRia.SharedComponents.Utilities;
using System;
using System.Collections.Generic;
using System.Windows;

namespace ZalreRia.WindowsControl.Settings.ViewModels.Taskbar
{
    public sealed class SelectionViewModel : MenuItem
    {
        #region Private Fields

        /// <summary>
        /// One gaze command per selection level; each is built once in the constructor and differs
        /// only in the TaskSelection it passes on.
        /// </summary>
        private System.Windows.Input.ICommand _primarySelectionAnimationHasGazeChangedCommand;
        private System.Windows.Input.ICommand _secondarySelectionAnimationHasGazeChangedCommand;
        private System.Windows.Input.ICommand _tertiarySelectionAnimationHasGazeChangedCommand;

        /// <summary>
        /// The animation state below is shared by the gaze handler and ResetAnimations, and reaches
        /// bindings only through the notifying properties.
        /// </summary>
        private string _animationPath;
        private Boolean _isAnimationVisible;
        private Boolean _isAnimationPlaying;
        private Boolean _canPlayAnimation = true;
        private TaskSelection _currentSelectionAnimation;
        /// <summary>
        /// Holds None at most before construction finishes, because every assignment goes through
        /// SetActivationMethod.
        /// </summary>
        private ActivationMethod _globalActivationMethod;

        #endregion

        #region Constructor

        public SelectionViewModel(string name, IMenuController menuController, Dictionary<string, string> tabs, SettingsProvider settingsProvider, SharedComponents.Localization.ILocalizedResources localizedResources)
            : base(name, menuController, settingsProvider, localizedResources)
        {
            Tabs = tabs;

            // Runs before the commands exist; because the private setter writes back, a stored
            // None is replaced in the settings by DwellControl during construction.
            SetActivationMethod(this.SettingsProvider.GlobalActivationMethod);

            // The command parameter is taken as the animation path; a parameter that is not a
            // string becomes null, and CanExecute always returns true.
            PrimarySelectionAnimationHasGazeChangedCommand = new Command(parameter =>
            {
                OnAnimationHasGazeChanged(parameter as string, TaskSelection.Primary);
            }, parameter => true);

            SecondarySelectionAnimationHasGazeChangedCommand = new Command(parameter =>
            {
                OnAnimationHasGazeChanged(parameter as string, TaskSelection.Secondary);
            }, parameter => true);

            TertiarySelectionAnimationHasGazeChangedCommand = new Command(parameter =>
            {
                OnAnimationHasGazeChanged(parameter as string, TaskSelection.Tertiary);
            }, parameter => true);

            // Both setters compare against the same provider value they are assigned from, so
            // these lines neither write to the provider nor raise notifications.
            IsSecondarySelectionEnabled = this.SettingsProvider.WindowsControlSecondarySelectionEnabled;
            IsTertiarySelectionEnabled = this.SettingsProvider.WindowsControlTertiarySelectionEnabled;

            SettingsProvider.GlobalActivationMethodChanged += OnGlobalActivationMethodChanged;
        }

        #endregion

        #region Properties
        public ActivationMethod GlobalActivationMethod
        {
            get
            {
                return _globalActivationMethod;
            }
            // There is no equality check, so every set writes the provider and raises a
            // notification, even when the value is unchanged.
            private set
            {
                _globalActivationMethod = value;
                SettingsProvider.GlobalActivationMethod = _globalActivationMethod;
                NotifyPropertyChanged("GlobalActivationMethod");
            }
        }

        public System.Windows.Input.ICommand PrimarySelectionAnimationHasGazeChangedCommand
        {
            get
            {
                return _primarySelectionAnimationHasGazeChangedCommand;
            }
            set
            {
                _primarySelectionAnimationHasGazeChangedCommand = value;
                NotifyPropertyChanged("PrimarySelectionAnimationHasGazeChangedCommand");
            }
        }

        public System.Windows.Input.ICommand SecondarySelectionAnimationHasGazeChangedCommand
        {
            get
            {
                return _secondarySelectionAnimationHasGazeChangedCommand;
            }
            set
            {
                _secondarySelectionAnimationHasGazeChangedCommand = value;
                NotifyPropertyChanged("SecondarySelectionAnimationHasGazeChangedCommand");
            }
        }

        public System.Windows.Input.ICommand TertiarySelectionAnimationHasGazeChangedCommand
        {
            get
            {
                return _tertiarySelectionAnimationHasGazeChangedCommand;
            }
            set
            {
                _tertiarySelectionAnimationHasGazeChangedCommand = value;
                NotifyPropertyChanged("TertiarySelectionAnimationHasGazeChangedCommand");
            }
        }

        public TaskSelection CurrentSelectionAnimation
        {
            get
            {
                return _currentSelectionAnimation;
            }
            set
            {
                _currentSelectionAnimation = value;
                NotifyPropertyChanged("CurrentSelectionAnimation");
            }
        }

        public string AnimationPath
        {
            get
            {
                return _animationPath;
            }
            set
            {
                _animationPath = value;
                NotifyPropertyChanged("AnimationPath");
            }
        }

        /// <summary>
        /// The setter does not compare values, so assigning the current value still raises
        /// PropertyChanged; OnAnimationHasGazeChanged uses this to pulse the flag.
        /// </summary>
        public Boolean IsAnimationPlaying
        {
            get
            {
                return _isAnimationPlaying;
            }
            set
            {
                _isAnimationPlaying = value;
                NotifyPropertyChanged("IsAnimationPlaying");
            }
        }

        public Boolean IsAnimationVisible
        {
            get
            {
                return _isAnimationVisible;
            }
            set
            {
                _isAnimationVisible = value;
                NotifyPropertyChanged("IsAnimationVisible");
            }
        }

        public Boolean CanPlayAnimation
        {
            get
            {
                return _canPlayAnimation;
            }
            set
            {
                _canPlayAnimation = value;
                NotifyPropertyChanged("CanPlayAnimation");
            }
        }

        #region Secondary and Tertiary Selection

        /// <summary>
        /// Backed only by the provider; the setter writes and notifies only when the value actually
        /// changes.
        /// </summary>
        public Boolean IsSecondarySelectionEnabled
        {
            get
            {
                return SettingsProvider.WindowsControlSecondarySelectionEnabled;
            }
            set
            {
                if (SettingsProvider.WindowsControlSecondarySelectionEnabled != value)
                {
                    SettingsProvider.WindowsControlSecondarySelectionEnabled = value;
                    NotifyPropertyChanged(() => IsSecondarySelectionEnabled);
                }
            }
        }

        public Boolean IsTertiarySelectionEnabled
        {
            get
            {
                return SettingsProvider.WindowsControlTertiarySelectionEnabled;
            }
            set
            {
                if (SettingsProvider.WindowsControlTertiarySelectionEnabled != value)
                {
                    SettingsProvider.WindowsControlTertiarySelectionEnabled = value;
                    NotifyPropertyChanged(() => IsTertiarySelectionEnabled);
                }
            }
        }

        #endregion
        #endregion

        #region All Menu stuff

        /// <summary>
        /// The base handler runs first and may set cancel, but the animations are reset whatever it
        /// decides.
        /// </summary>
        public override void OnLeaving(string target, ref Boolean cancel)
        {
            base.OnLeaving(target, ref cancel);
            ResetAnimations();
        }

        /// <summary>
        /// As in OnLeaving, the state is cleared even when the base sets cancel, so the next
        /// showing starts with no animation visible or playing.
        /// </summary>
        public override void OnHidingMenu(ref Boolean cancel, object data = null)
        {
            base.OnHidingMenu(ref cancel, data);
            ResetAnimations();
        }

        #endregion

        #region Private Methods
        private void ResetAnimations()
        {
            AnimationPath = null;
            IsAnimationVisible = false;
            IsAnimationPlaying = false;
            CurrentSelectionAnimation = TaskSelection.Primary;
        }

        private void OnAnimationHasGazeChanged(string animationPath, TaskSelection selection)
        {
            // Repeated gaze on the animation that is already playing is ignored, with paths
            // compared without case, so that animation is not restarted. Two null paths also count
            // as equal.
            if (IsAnimationPlaying && String.Equals(AnimationPath, animationPath, StringComparison.OrdinalIgnoreCase))
            {
                return;
            }

            AnimationPath = animationPath;
            IsAnimationVisible = true;
            // Setting false and then true raises two notifications, so a binding that reacts to
            // the flag becoming true sees a fresh change even when an animation was already
            // playing.
            IsAnimationPlaying = false;
            IsAnimationPlaying = true;
            CurrentSelectionAnimation = selection;
        }

        /// <summary>
        /// Dispatcher.Invoke is synchronous, so the thread that raised the event waits until the UI
        /// thread has applied the new method.
        /// </summary>
        private void OnGlobalActivationMethodChanged(object sender, SettingsChangedEventArgs<ActivationMethod> e)
        {
            Application.Current.Dispatcher.Invoke(() => SetActivationMethod(e.NewValue));
        }

        /// <summary>
        /// None is mapped to DwellControl so the page always shows a concrete method; the property
        /// setter then stores the result back to the provider.
        /// </summary>
        private void SetActivationMethod(ActivationMethod activationMethod)
        {
            if (activationMethod == ActivationMethod.None)
            {
                activationMethod = ActivationMethod.DwellControl;    // Set to standard if None
            }

            GlobalActivationMethod = activationMethod;
        }
        #endregion
    }
}
