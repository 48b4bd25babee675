/*
 * Settings page view model for Windows Control startup behaviour. Two bool properties read and
 * write SettingsProvider values directly and raise a change notification on each write. The tabs
 * dictionary passed in is exposed through Tabs.
 */
using System.Collections.Generic;
using ZalreRia.EyeAssist.Client.Settings;
using ZalreRia.EyeAssist.Menus;
using ZalreRia.EyeAssist.Menus.MenuItems;
using ZalreRia.SharedComponents.Localization;

namespace ZalreRia.WindowsControl.Settings.ViewModels.GeneralSettings
{
    public sealed class GeneralSettingsViewModel : MenuItem
    {
        public GeneralSettingsViewModel(string name, 
                                        IMenuController menuController,
                                        Dictionary<string, string> tabs,
                                        SettingsProvider settingsProvider,
                                        ILocalizedResources localizedResources) 
            : base(name, menuController, settingsProvider, localizedResources)
        {
            Tabs = tabs;
        }

        public bool IsWindowsControlAutostartedOnStartup
        {
            get 
            {
                // The stored setting is the single source of truth; no value is cached in this
                // class.
                return SettingsProvider.WindowsControlAutoStartWithWindows;
            }

            set
            {
                SettingsProvider.WindowsControlAutoStartWithWindows = value;
                // The notification name is a string literal, so it must be renamed together with
                // the property.
                NotifyPropertyChanged("IsWindowsControlAutostartedOnStartup");
            }
        }

        public bool IsControllerMinimizedOnStartup
        {
            get
            {
                return SettingsProvider.MinimizeControllerOnStartup;
            }

            set
            {
                SettingsProvider.MinimizeControllerOnStartup = value;
                // Notified on every write, even when the value is unchanged.
                NotifyPropertyChanged("IsControllerMinimizedOnStartup");
            }
        }
    }
}
