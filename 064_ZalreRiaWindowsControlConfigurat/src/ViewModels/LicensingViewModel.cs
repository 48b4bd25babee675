/*
 * Licensing page that either passes straight through or blocks on a licensing window. On entry it
 * skips ahead when a valid license has been reported, a Windows Control trial passes, or the
 * machine is a funded EyeMobile device. Otherwise it subscribes to the window's close event and
 * shows the window. The validator's status event keeps _isLicensed current, and that flag decides
 * on close whether the guide moves forward or back.
 */
namespace ZalreRia.WindowsControl.ConfigurationGuide.ViewModels
{
  using System;
  using ZalreRia.EyeAssist.Client.Settings;
  using ZalreRia.EyeAssist.ConfigurationGuide.ViewModels;
  using ZalreRia.EyeAssist.Menus;
  using ZalreRia.EyeAssist.Menus.Transitions;
  using ZalreRia.SharedComponents.Licensing.LicensingStrategy;
  using ZalreRia.SharedComponents.Licensing.LicensingStrategy.PassCondition;
  using ZalreRia.SharedComponents.Localization;
  using Tobii.Licensing;
  using ZalreRia.SharedComponents.Logging;

  public sealed class LicensingViewModel : ConfigurationGuideViewModelBase
  {
    private readonly LicensingStrategy _licensingStrategy;
    private readonly ILicenseValidator _licensingValidator;
    private readonly WindowsControlTrialPassCondition _windowsControlTrialPassCondition = new WindowsControlTrialPassCondition();
    private readonly IFundedDeviceHelper _fundedDeviceHelper;
    /// <summary>
    /// Written only by the validator's status event, so it stays false until a status arrives.
    /// </summary>
    private bool _isLicensed;

    public LicensingViewModel(string name, IMenuController menuController, SettingsProvider settingsProvider, ILocalizedResources localizedResources, ILicenseValidator licensingValidator, IFundedDeviceHelper fundedDeviceHelper, LicensingStrategy licensingStrategy)
      : base(name, menuController, settingsProvider, localizedResources)
    {
      IsFooterVisible = false;

      _licensingValidator = licensingValidator;
      _fundedDeviceHelper = fundedDeviceHelper;
      _licensingStrategy = licensingStrategy;
      _licensingValidator.RaiseLicenseStatusEvent += OnRaiseLicenseStatusEvent;
    }

    public override void OnEnter(string source, object data = null)
    {
      base.OnEnter(source, data);

      // Example: no valid license, a failing trial check and a non-funded device show the window.
      // If any one of the three checks passes, the guide moves to the next page.
      if (!_isLicensed && (_windowsControlTrialPassCondition.IsPass == false && !_fundedDeviceHelper.IsFundedEyeMobileDevice()))
      {
        _licensingStrategy.LicensingWindowClosed += OnLicensingWindowClosed;
        _licensingStrategy.ShowLicensingWindow(true);
      }
      else
      {
        MenuController.Transition(TransitionDirection.Next);
      }
    }

    public override void OnLeave(string target)
    {
      base.OnLeave(target);

      // Removing the handler here pairs with the subscription in OnEnter, so entering the page
      // again does not stack handlers.
      _licensingStrategy.LicensingWindowClosed -= OnLicensingWindowClosed;
    }

    private void OnLicensingWindowClosed(object sender, EventArgs eventArgs)
    {
      // Closing the window without a valid license sends the user back one page.
      MenuController.Transition(_isLicensed ? TransitionDirection.Next : TransitionDirection.Previous);
    }

    private void OnRaiseLicenseStatusEvent(object sender, LicenseStatusEventArgs args)
    {
      Log.InfoFormat("License status changed to {0}.", args.Status);
      // Only the professional perpetual status counts as licensed; every other status clears the
      // flag.
      _isLicensed = args.Status == LicenseStatusEventArgs.LicenseStatus.ValidProfessionalPerpetual;
    }
  }
}
