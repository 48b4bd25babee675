/*
 * Extends the shared About page with Windows Control details. Its product version is put at the
 * head of the system information list, and a command opens the licensing window for the Windows
 * Control product. The version is read from the executable each time it is requested, with a
 * localized fallback when none is found. The licensing strategy is created in the constructor and
 * disposed with the view model. The system information list is built once at construction and
 * rebuilt on each page entry.
 */
using System;
using System.Collections.Generic;
using System.Reflection;
using System.Windows;
using System.Windows.Input;
using ZalreRia.EyeAssist.Client.Server;
using ZalreRia.EyeAssist.Client.Settings;
using ZalreRia.EyeAssist.Menus;
using ZalreRia.EyeAssist.Settings.Models;
using ZalreRia.EyeAssist.Settings.ViewModels.GeneralSettings;
using ZalreRia.SharedComponents.Licensing;
using ZalreRia.SharedComponents.Licensing.LicensingStrategy;
using ZalreRia.SharedComponents.Licensing.LicensingStrategy.PassCondition;
using ZalreRia.SharedComponents.Localization;
using ZalreRia.SharedComponents.Utilities;
using ZalreRia.WindowsControl.Settings.Models;

namespace ZalreRia.WindowsControl.Settings.ViewModels.GeneralSettings
{
    public sealed class AboutViewModel : EyeAssist.Settings.ViewModels.GeneralSettings.AboutViewModel
    {
        /// <summary>
        /// Product name handed to the licensing strategy created in the constructor.
        /// </summary>
        private const string WindowsControlProductName = "Windows Control";
        private readonly LicensingStrategy _licensingStrategy;
        private readonly Uri _productIcon;

        public AboutViewModel(string name,
                              IMenuController menuController,
                              Dictionary<string, string> eyeTrackingSettingsTabs,
                              SettingsProvider settingsProvider,
                              IServerManager serverManager,
                              ILocalizedResources localizedResources)
            : base(name, menuController, eyeTrackingSettingsTabs, settingsProvider, serverManager, localizedResources)
        {
            //Build Action needs to be Resource when using pack:// syntax in references.
            _productIcon = new Uri("pack://application:,,,/ZalreRia.EyeAssist.Common;component/Presentation/ApplicationIcons/WindowsControl.ico", UriKind.RelativeOrAbsolute);
            // Built here as well as on each entry, so the list is filled before the page is first
            // entered.
            SystemInformation = GenerateSystemInformation();
            _licensingStrategy = new LicensingStrategy(WindowsControlProductName, _productIcon, new WindowsControlSettingsLicensingManager());

            // Always executable; each run opens the licensing window through the one strategy
            // created above.
            LaunchLicenseWindowCommand = new Command(
                o =>
                {
                    _licensingStrategy.ShowLicensingWindow(true);
                }, o => true);
        }

        public ICommand LaunchLicenseWindowCommand { get; private set; }

        private string WindowsControlVersion
        {
            get
            {
                // Evaluated on every read, so each rebuild of the list picks up the version of the
                // executable as it is then.
                var windowsControlVersion = AssemblyUtilities.GetProductVersion(ExecutableUtilities.GetExecutablePath(ExecutableApplication.WindowsControlApplication));
                // A null version is shown as the localized "not available" text.
                return windowsControlVersion ?? LocalizedResources.GetTranslation("Settings.GeneralSettings.About.NotAvailable");
            }
        }

        public override void OnEnter(string source, object data = null)
        {
            base.OnEnter(source, data);

            // Queued on the dispatcher rather than run inline, so the rebuild happens after
            // OnEnter and the base entry logic have returned.
            Application.Current.Dispatcher.BeginInvoke((Action)(() =>
            {
                SystemInformation = GenerateSystemInformation();
            }));
        }

        protected override void Dispose(bool disposeManaged)
        {
            base.Dispose(disposeManaged);

            if (disposeManaged)
            {
                // Disposed only when disposeManaged is true, after the base class has disposed its
                // own state.
                if (_licensingStrategy != null)
                {
                    _licensingStrategy.Dispose();
                }
            }
        }

        /// <summary>
        /// Windows Control's own product version is listed first, ahead of the base entries.
        /// </summary>
        protected override IEnumerable<ComponentInformation> GenerateSystemInformation()
        {
            var componentInformationList = new List<ComponentInformation>
            {
                new ComponentInformation(LocalizedResources.GetTranslation("Settings.GeneralSettings.About.WindowsControl"), 
                                         WindowsControlVersion)
            };
            componentInformationList.AddRange(base.GenerateSystemInformation());
            return componentInformationList;
        }

        protected override void LocalizedResourcesOnCultureChanged(object sender, CultureChangedEventArgs cultureChangedEventArgs)
        {
            base.LocalizedResourcesOnCultureChanged(sender, cultureChangedEventArgs);
            // Raises a change for the version so that its localized fallback text is re-read in
            // the new culture.
            NotifyPropertyChanged(() => WindowsControlVersion);
        }
    }
}
