/*
 * Page for returning users whose three commands each pass a settings page name to
 * App.LaunchWindowsControlSettingsAndShutdown. The footer is hidden, and entering the page allows
 * the menu to be closed with gaze.
 */
namespace ZalreRia.WindowsControl.ConfigurationGuide.ViewModels
{
  using System.Windows.Input;
  using ZalreRia.EyeAssist.Client.Settings;
  using ZalreRia.EyeAssist.ConfigurationGuide.ViewModels;
  using ZalreRia.EyeAssist.Menus;
  using ZalreRia.SharedComponents.Localization;
  using ZalreRia.SharedComponents.Utilities;

  public sealed class WelcomeBackViewModel : ConfigurationGuideViewModelBase
  {
    public WelcomeBackViewModel(string name, IMenuController menuController, SettingsProvider settingsProvider, ILocalizedResources localizedResources)
      : base(name, menuController, settingsProvider, localizedResources)
    {
      IsFooterVisible = false;
      // Page names are passed as they are. The tutorial command opens HelpAndUsage.Help, and the
      // licensing command opens GeneralSettings.About.
      GoToCalibrationSettingsCommand = new Command(parameter => RaiseLaunchWindowsControlSettings("EyeTracking.Calibration"), parameter => true);
      GoToTutorialCommand = new Command(parameter => RaiseLaunchWindowsControlSettings("HelpAndUsage.Help"), parameter => true);
      GoToLicensingCommand = new Command(parameter => RaiseLaunchWindowsControlSettings("GeneralSettings.About"), parameter => true);
    }

    public ICommand GoToCalibrationSettingsCommand { get; private set; }

    public ICommand GoToTutorialCommand { get; private set; }

    public ICommand GoToLicensingCommand { get; private set; }

    public override void OnEnter(string source, object data = null)
    {
      base.OnEnter(source, data);
      MenuController.CanCloseWithGaze = true;
    }

    /// <summary>
    /// Casts the current WPF application to App, so it throws InvalidCastException if the
    /// application is of another type.
    /// </summary>
    private static void RaiseLaunchWindowsControlSettings(string page)
    {
      ((App)System.Windows.Application.Current).LaunchWindowsControlSettingsAndShutdown(page);
    }
  }
}
