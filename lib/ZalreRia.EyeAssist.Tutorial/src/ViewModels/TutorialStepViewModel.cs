namespace ZalreRia.EyeAssist.Tutorial.ViewModels
{
    using Client.Settings;
    using Menus;
    using Menus.MenuItems;
    using Models.WindowsControl;
    using SharedComponents.Localization;

    /// <summary>
    /// A tutorial page showing its step's title and text in the current language.
    /// </summary>
    public class TutorialStepViewModel : MenuItem
    {
        private readonly TutorialStep _step;

        public TutorialStepViewModel(TutorialStep step, IMenuController menuController, SettingsProvider settingsProvider, ILocalizedResources localizedResources)
            : base(step.Name, menuController, settingsProvider, localizedResources)
        {
            _step = step;
            localizedResources.CultureChanged += (sender, args) =>
            {
                NotifyPropertyChanged("Title");
                NotifyPropertyChanged("Text");
            };
        }

        public string Title
        {
            get { return LocalizedResources.GetTranslation(_step.TitleKey); }
        }

        public string Text
        {
            get { return LocalizedResources.GetTranslation(_step.TextKey); }
        }
    }
}
