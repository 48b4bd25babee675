/*
 * Start page menu item that hides its header and exposes a Title joining two translated strings
 * with a space.
 */
using ZalreRia.EyeAssist.Client.Settings;
using ZalreRia.EyeAssist.Menus;
using ZalreRia.EyeAssist.Menus.MenuItems;
using ZalreRia.SharedComponents.Localization;

namespace ZalreRia.WindowsControl.Settings.ViewModels
{
    public sealed class StartViewModel : MenuItem
    {
        public StartViewModel(string name, IMenuController menuController, SettingsProvider settingsProvider, ILocalizedResources localizedResources)
            : base(name, menuController, settingsProvider, localizedResources)
        {
            IsHeaderVisible = false;
            // Raising the change for Title on each culture switch makes bindings re-read it, since
            // the getter translates anew on every call.
            LocalizedResources.CultureChanged += (sender, args) => NotifyPropertyChanged(() => Title);
        }

        public string Title
        {
            get
            {
                return LocalizedResources.GetTranslation("Application.WindowsControl.Name") + " " + LocalizedResources.GetTranslation("Settings.Title");
            }
        }
    }
}
