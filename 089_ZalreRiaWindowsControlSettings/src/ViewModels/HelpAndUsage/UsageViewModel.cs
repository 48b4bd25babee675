/*
 * Settings page view model that exposes the Windows Control statistics-gathering switch, stored in
 * SettingsProvider. The tabs dictionary passed in is exposed through Tabs.
 */
using System.Collections.Generic;
using ZalreRia.EyeAssist.Client.Settings;
using ZalreRia.EyeAssist.Menus;
using ZalreRia.EyeAssist.Menus.MenuItems;
using ZalreRia.SharedComponents.Localization;

namespace ZalreRia.WindowsControl.Settings.ViewModels.HelpAndUsage
{
    public sealed class UsageViewModel : MenuItem
    {
        public UsageViewModel(string name,
                              IMenuController menuController,
                              Dictionary<string, string> tabs,
                              SettingsProvider settingsProvider,
                              ILocalizedResources localizedResources)
            : base(name, menuController, settingsProvider, localizedResources)
        {
            Tabs = tabs;
        }

        public bool WindowsControlGatherStatisticsEnabled
        {
            get
            {
                return SettingsProvider.WindowsControlGatherStatisticsEnabled;
            }

            set
            {
                SettingsProvider.WindowsControlGatherStatisticsEnabled = value;
                // The string must match the property name; the notification is raised on every
                // write, changed or not.
                NotifyPropertyChanged("WindowsControlGatherStatisticsEnabled");
            }
        }
    }
}
