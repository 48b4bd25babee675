/*
 * Final page of the guide. Its footer is hidden, and each entry resets the launch-on-exit choice
 * to checked. The finish command marks the guide as completed in settings and closes the menu.
 */
namespace ZalreRia.WindowsControl.ConfigurationGuide.ViewModels
{
  using System.Windows.Input;
  using ZalreRia.EyeAssist.Client.Settings;
  using ZalreRia.EyeAssist.ConfigurationGuide.ViewModels;
  using ZalreRia.EyeAssist.Menus;
  using ZalreRia.SharedComponents.Localization;
  using ZalreRia.SharedComponents.Utilities;

  public sealed class FinishViewModel : ConfigurationGuideViewModelBase
  {
    /// <summary>
    /// Nullable so a three-state binding can hold it. It stays null until the page is first
    /// entered.
    /// </summary>
    private bool? _launchWindowsControlOnExit;

    public FinishViewModel(string name, IMenuController menuController, SettingsProvider settingsProvider, ILocalizedResources localizedResources)
      : base(name, menuController, settingsProvider, localizedResources)
    {
      IsFooterVisible = false;
      FinishCommand = new Command(OnFinishCommandExecuted, parameter => true);
    }

    public bool? LaunchWindowsControlOnExit
    {
      get
      {
        return _launchWindowsControlOnExit;
      }
      set
      {
        _launchWindowsControlOnExit = value;
        NotifyPropertyChanged("LaunchWindowsControlOnExit");
      }
    }

    public ICommand FinishCommand { get; set; }

    public override void OnEnter(string source, object data = null)
    {
      base.OnEnter(source, data);

      // Every entry sets this back to true, so an unchecked choice from an earlier visit is not
      // kept.
      LaunchWindowsControlOnExit = true;
    }

    private void OnFinishCommandExecuted(object parameter)
    {
      SettingsProvider.ConfigGuideHasBeenCompleted = true;
      MenuController.CloseMenu(null);
    }
  }
}
