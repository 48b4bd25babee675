namespace ZalreRia.EyeAssist.Settings.ViewModels.HelpAndUsage
{
    using System.Collections.Generic;
    using System.Windows.Input;
    using Client.Server;
    using Client.Settings;
    using Menus;
    using Menus.MenuItems;
    using SharedComponents.Localization;
    using SharedComponents.Utilities;

    /// <summary>
    /// The Help page: it opens the tutorial at its first step.
    /// </summary>
    public class HelpViewModel : MenuItem
    {
        public HelpViewModel(string name, IMenuController menuController, Dictionary<string, string> tabs, SettingsProvider settingsProvider, IServerManager serverManager, ILocalizedResources localizedResources, IMenuController tutorial)
            : base(name, menuController, settingsProvider, localizedResources)
        {
            Tabs = tabs;
            ShowTutorialCommand = new Command(parameter => tutorial.ShowMenu(null), parameter => true);
        }

        public ICommand ShowTutorialCommand { get; private set; }
    }
}
