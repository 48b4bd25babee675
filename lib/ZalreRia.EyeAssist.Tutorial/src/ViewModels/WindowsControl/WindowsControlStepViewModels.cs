namespace ZalreRia.EyeAssist.Tutorial.ViewModels.WindowsControl
{
    using System;
    using System.Collections.Generic;
    using System.Windows;
    using System.Windows.Input;
    using Client.Settings;
    using Menus;
    using Models.WindowsControl;
    using SharedComponents.Localization;
    using SharedComponents.Utilities;
    using Views.WindowsControl;

    /// <summary>
    /// The tutorial's first page; where skipping is enabled it offers to skip the tutorial.
    /// </summary>
    public class WindowsControlIntroductionStepViewModel : TutorialStepViewModel
    {
        private bool _isSkipEnabled;
        private bool _isGazeEnabled = true;

        public WindowsControlIntroductionStepViewModel(string name, IMenuController menuController, SettingsProvider settingsProvider, ILocalizedResources localizedResources)
            : base(new TutorialStep(name), menuController, settingsProvider, localizedResources)
        {
        }

        public bool IsSkipEnabled
        {
            get { return _isSkipEnabled; }
            set
            {
                _isSkipEnabled = value;
                NotifyPropertyChanged("IsSkipEnabled");
            }
        }

        public ICommand SkipTutorialCommand { get; set; }

        /// <summary>
        /// Whether the page's buttons can be activated by gaze.
        /// </summary>
        public bool IsGazeEnabled
        {
            get { return _isGazeEnabled; }
            set
            {
                _isGazeEnabled = value;
                NotifyPropertyChanged("IsGazeEnabled");
            }
        }
    }

    /// <summary>
    /// The tutorial's last page: finishing closes the tutorial.
    /// </summary>
    public class WindowsControlFinishStepViewModel : TutorialStepViewModel
    {
        public WindowsControlFinishStepViewModel(string name, IMenuController menuController, SettingsProvider settingsProvider, ILocalizedResources localizedResources)
            : base(new TutorialStep(name), menuController, settingsProvider, localizedResources)
        {
            FinishCommand = new Command(parameter => MenuController.CloseMenu(), parameter => true);
        }

        public ICommand FinishCommand { get; private set; }
    }

    /// <summary>
    /// The tutorial window's menu, with commands to step through it and to close it.
    /// </summary>
    public class WindowsControlTutorialWindowViewModel : Menu
    {
        public WindowsControlTutorialWindowViewModel(ILocalizedResources localizedResources)
        {
            LocalizedResources = localizedResources;
            NextCommand = new Command(parameter => Transition(Menus.Transitions.TransitionDirection.Next), parameter => true);
            PreviousCommand = new Command(parameter => Transition(Menus.Transitions.TransitionDirection.Previous), parameter => true);
            CloseCommand = new Command(parameter => CloseMenu(), parameter => true);
        }

        public ILocalizedResources LocalizedResources { get; private set; }

        public ICommand NextCommand { get; private set; }

        public ICommand PreviousCommand { get; private set; }

        public ICommand CloseCommand { get; private set; }
    }

    public static class TutorialMenuExtensions
    {
        /// <summary>
        /// Adds a page showing its step's title and text for each of the steps.
        /// </summary>
        public static void AddGenericMenuItems(this Menu menu, IDictionary<string, TutorialStep> steps, IMenuController menuController, ILocalizedResources localizedResources, SettingsProvider settingsProvider)
        {
            foreach (var step in steps.Values)
            {
                menu.AddMenuItem(new TutorialStepViewModel(step, menuController, settingsProvider, localizedResources), new Lazy<FrameworkElement>(() => new TutorialStepView()));
            }
        }
    }
}
