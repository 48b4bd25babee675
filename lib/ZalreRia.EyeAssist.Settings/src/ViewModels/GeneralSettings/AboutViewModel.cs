namespace ZalreRia.EyeAssist.Settings.ViewModels.GeneralSettings
{
    using System.Collections.Generic;
    using Client.Server;
    using Client.Settings;
    using Menus;
    using Menus.MenuItems;
    using Models;
    using SharedComponents.Localization;

    /// <summary>
    /// The About page: the versions of the EyeAssist components and the connected eye tracker.
    /// </summary>
    public class AboutViewModel : MenuItem
    {
        private readonly IServerManager _serverManager;
        private IEnumerable<ComponentInformation> _systemInformation;

        public AboutViewModel(string name, IMenuController menuController, Dictionary<string, string> tabs, SettingsProvider settingsProvider, IServerManager serverManager, ILocalizedResources localizedResources)
            : base(name, menuController, settingsProvider, localizedResources)
        {
            _serverManager = serverManager;
            Tabs = tabs;
            LocalizedResources.CultureChanged += LocalizedResourcesOnCultureChanged;
        }

        public IEnumerable<ComponentInformation> SystemInformation
        {
            get { return _systemInformation; }
            protected set
            {
                _systemInformation = value;
                NotifyPropertyChanged("SystemInformation");
            }
        }

        protected virtual IEnumerable<ComponentInformation> GenerateSystemInformation()
        {
            var notAvailable = LocalizedResources.GetTranslation("Settings.GeneralSettings.About.NotAvailable");
            var serverVersion = AssemblyUtilities.GetProductVersion(ExecutableUtilities.GetExecutablePath(ExecutableApplication.EyeAssistServer));
            var information = new List<ComponentInformation>
            {
                new ComponentInformation(LocalizedResources.GetTranslation("Settings.GeneralSettings.About.EyeAssist"), serverVersion ?? notAvailable)
            };

            var eyeTracker = _serverManager.GetEyeTrackerIdentity();
            if (eyeTracker != null && !string.IsNullOrEmpty(eyeTracker.Model))
            {
                information.Add(new ComponentInformation(eyeTracker.Model, eyeTracker.SerialNumber));
            }

            return information;
        }

        protected virtual void LocalizedResourcesOnCultureChanged(object sender, CultureChangedEventArgs cultureChangedEventArgs)
        {
            SystemInformation = GenerateSystemInformation();
        }

        protected override void Dispose(bool disposeManaged)
        {
            if (disposeManaged)
            {
                LocalizedResources.CultureChanged -= LocalizedResourcesOnCultureChanged;
            }
        }
    }
}
