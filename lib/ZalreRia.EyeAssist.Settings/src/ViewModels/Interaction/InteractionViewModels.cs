namespace ZalreRia.EyeAssist.Settings.ViewModels.Interaction
{
    using System;
    using System.Collections.Generic;
    using Client.Interaction;
    using Client.Settings;
    using Menus;
    using Menus.MenuItems;
    using SharedComponents.DisplayAreaHandling;
    using SharedComponents.Localization;

    /// <summary>
    /// The Activation page: dwell or switch activation; the programs add their own dwell settings.
    /// </summary>
    public class ActivationViewModelBase : MenuItem
    {
        public ActivationViewModelBase(string name, IMenuController menuController, SettingsProvider settingsProvider, IEyeTrackedScreenProvider eyeTrackedScreenProvider, ILocalizedResources localizedResources)
            : base(name, menuController, settingsProvider, localizedResources)
        {
            EyeTrackedScreenProvider = eyeTrackedScreenProvider;
            SettingsProvider.GlobalActivationMethodChanged += OnGlobalActivationMethodChanged;
        }

        public bool IsDwell
        {
            get { return SettingsProvider.GlobalActivationMethod == ActivationMethod.Dwell; }
            set
            {
                if (value)
                {
                    SettingsProvider.GlobalActivationMethod = ActivationMethod.Dwell;
                }
            }
        }

        public bool IsSwitch
        {
            get { return SettingsProvider.GlobalActivationMethod == ActivationMethod.SwitchClick; }
            set
            {
                if (value)
                {
                    SettingsProvider.GlobalActivationMethod = ActivationMethod.SwitchClick;
                }
            }
        }

        protected IEyeTrackedScreenProvider EyeTrackedScreenProvider { get; private set; }

        protected override void Dispose(bool disposeManaged)
        {
            if (disposeManaged)
            {
                SettingsProvider.GlobalActivationMethodChanged -= OnGlobalActivationMethodChanged;
            }
        }

        private void OnGlobalActivationMethodChanged(object sender, SettingsChangedEventArgs<ActivationMethod> e)
        {
            NotifyPropertyChanged("IsDwell");
            NotifyPropertyChanged("IsSwitch");
        }
    }

    /// <summary>
    /// The Feedback page: what is shown while a dwell activation runs.
    /// </summary>
    public class FeedbackViewModel : MenuItem
    {
        public FeedbackViewModel(string name, IMenuController menuController, Dictionary<string, string> tabs, SettingsProvider settingsProvider, ILocalizedResources localizedResources)
            : base(name, menuController, settingsProvider, localizedResources)
        {
            Tabs = tabs;
        }

        public IEnumerable<DwellFeedbackType> DwellFeedbackTypes
        {
            get { return (DwellFeedbackType[])Enum.GetValues(typeof(DwellFeedbackType)); }
        }

        public DwellFeedbackType DwellFeedbackType
        {
            get { return SettingsProvider.DwellFeedbackType; }
            set
            {
                SettingsProvider.DwellFeedbackType = value;
                NotifyPropertyChanged("DwellFeedbackType");
            }
        }
    }
}
