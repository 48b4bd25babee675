/*
 * Shell view model for the guide window, built on Menu. It drives the window title, the tutorial
 * breadcrumbs and the eye-tracker status indicator from the current menu item name. Transitions,
 * menu showing and eye-tracker connection changes all lead to UpdateControlsVisibility, which
 * recomputes breadcrumb and status visibility. Culture changes re-raise the title and breadcrumb
 * labels so bindings read fresh translations. Setting the displayed content also gives it a data
 * context from the matching menu item when it has none, and breadcrumb clicks transition directly
 * to the clicked step name.
 */
namespace ZalreRia.WindowsControl.ConfigurationGuide.ViewModels
{
  using System;
  using System.Collections.Generic;
  using System.Linq;
  using System.Linq.Expressions;
  using System.Windows;
  using System.Windows.Input;
  using ZalreRia.EyeAssist.Client.EyeTracker;
  using ZalreRia.EyeAssist.Common.EyeTracker;
  using ZalreRia.EyeAssist.Common.Extensions;
  using ZalreRia.EyeAssist.Menus;
  using ZalreRia.EyeAssist.Menus.Transitions;
  using ZalreRia.EyeAssist.Tutorial.Models.WindowsControl;
  using ZalreRia.SharedComponents.Localization;
  using ZalreRia.SharedComponents.Utilities;

  public class MainWindowViewModel : Menu
  {
    private readonly ILocalizedResources _localizedResources;
    private readonly IEyeTracker _eyeTracker;
    /// <summary>
    /// Pages on which the eye-tracker status stays hidden whatever the connection state. Contains
    /// matches these names exactly and case-sensitively.
    /// </summary>
    private readonly string[] _stepsWithHiddenEyeTrackerStatus;

    private bool _isEnabled;
    private bool _isBreadcrumbsVisible;
    private IEnumerable<string> _tutorialSteps;
    private FrameworkElement _currentMenuItemContent;
    private bool _isEyeTrackerStatusVisible;

    public MainWindowViewModel(ILocalizedResources localizedResources, IEyeTracker eyeTracker)
    {
      _localizedResources = localizedResources;
      _eyeTracker = eyeTracker;
      _stepsWithHiddenEyeTrackerStatus = new string[] { "Welcome", "WelcomeBack", "Licensing", "EyeTracker" };

      // Breadcrumb step names come from WindowsControlTutorialStepName through
      // GetConstFieldValues, with the root and finish tutorial names passed as the extra argument.
      TutorialSteps = typeof(WindowsControlTutorialStepName).GetConstFieldValues<string>(false, new[] { "WindowsControl.Tutorial", "WindowsControl.Tutorial.Finish" });

      // The command parameter must be a step name; a non-string parameter throws
      // InvalidCastException, and the step is passed to Transition with null data.
      BreadcrumbClickedCommand = new Command(step => Transition((string)step, null), parameter => true);

      // These subscriptions are never removed here, and the first three handlers only recompute
      // visibility.
      Transitioned += OnTransitioned;
      MenuShown += OnMenuShown;

      _eyeTracker.IsConnectedChanged += OnEyeTrackerConnectionChanged;
      _localizedResources.CultureChanged += LocalizedResourcesOnCultureChanged;
    }

    public override FrameworkElement CurrentMenuItemContent
    {
      get
      {
        return _currentMenuItemContent;
      }
      set
      {
        _currentMenuItemContent = value;
        // Content that already has a data context keeps it; otherwise it is bound to the menu item
        // for CurrentMenuItemName, so that name must already be current. The value must not be
        // null, because the setter dereferences it.
        if (_currentMenuItemContent.DataContext == null)
        {
          _currentMenuItemContent.DataContext = GetMenuItem(CurrentMenuItemName);
        }

        NotifyPropertyChanged("CurrentMenuItemContent");
        // The title depends on the current item, so it is re-raised on every content change.
        NotifyPropertyChanged(() => CurrentMenuItemTitle);
      }
    }

    public string CurrentMenuItemTitle
    {
      get
      {
        // Welcome and WelcomeBack both match this ordinal prefix and share one title, formatted
        // with the product name.
        if (CurrentMenuItemName.StartsWith("Welcome", StringComparison.Ordinal))
        {
          return string.Format(_localizedResources.CurrentCulture, _localizedResources.GetTranslation("ConfigurationGuide.Welcome.Title"), _localizedResources.GetTranslation("Application.WindowsControl.Name"));
        }

        // Every tutorial step shares one title: the product name, a space, then the tutorial
        // title.
        if (CurrentMenuItemName.StartsWith("WindowsControl.Tutorial", StringComparison.Ordinal))
        {
          return _localizedResources.GetTranslation("Application.WindowsControl.Name") + " " + _localizedResources.GetTranslation("WindowsControl.Tutorial.Title");
        }

        // Other pages try ConfigurationGuide.<name>.Title first. If that is null, empty or
        // whitespace, they fall back to ConfigurationGuide.WindowsControl.<name>.Title; for
        // example, Licensing tries ConfigurationGuide.Licensing.Title, then
        // ConfigurationGuide.WindowsControl.Licensing.Title.
        string title = _localizedResources.GetTranslation("ConfigurationGuide." + CurrentMenuItemName + ".Title");
        if (string.IsNullOrWhiteSpace(title))
        {
          title = _localizedResources.GetTranslation("ConfigurationGuide.WindowsControl." + CurrentMenuItemName + ".Title");
        }

        return title;
      }
    }

    public ICommand BreadcrumbClickedCommand { get; private set; }

    public bool IsEnabled
    {
      get
      {
        return _isEnabled;
      }
      set
      {
        _isEnabled = value;
        NotifyPropertyChanged("IsEnabled");
      }
    }

    public bool IsBreadcrumbsVisible
    {
      get
      {
        return _isBreadcrumbsVisible;
      }
      set
      {
        _isBreadcrumbsVisible = value;
        NotifyPropertyChanged("IsBreadcrumbsVisible");
      }
    }

    public IEnumerable<string> TutorialSteps
    {
      get
      {
        return _tutorialSteps;
      }
      set
      {
        _tutorialSteps = value;
        NotifyPropertyChanged("TutorialSteps");
      }
    }

    public IDictionary<string, string> TutorialStepLabels
    {
      get
      {
        // A new dictionary of 20 fixed step keys is built on every read, so a re-read after a
        // culture change notification picks up the new translations. These keys are kept
        // separately from TutorialSteps.
        return new Dictionary<string, string>
        {
          { "WindowsControl.Tutorial.Introduction", GetTutorialStepTitle("WindowsControl.Tutorial.Introduction") },
          { "WindowsControl.Tutorial.Controller", GetTutorialStepTitle("WindowsControl.Tutorial.Controller") },
          { "WindowsControl.Tutorial.Taskbar", GetTutorialStepTitle("WindowsControl.Tutorial.Taskbar") },
          { "WindowsControl.Tutorial.ClickTasks", GetTutorialStepTitle("WindowsControl.Tutorial.ClickTasks") },
          { "WindowsControl.Tutorial.LeftClick", GetTutorialStepTitle("WindowsControl.Tutorial.LeftClick") },
          { "WindowsControl.Tutorial.Activations", GetTutorialStepTitle("WindowsControl.Tutorial.Activations") },

          { "WindowsControl.Tutorial.KeyboardIntroduction", GetTutorialStepTitle("WindowsControl.Tutorial.KeyboardIntroduction") },
          { "WindowsControl.Tutorial.KeyboardHighlighted", GetTutorialStepTitle("WindowsControl.Tutorial.KeyboardHighlighted") },
          { "WindowsControl.Tutorial.KeyboardTasks", GetTutorialStepTitle("WindowsControl.Tutorial.KeyboardTasks") },

          { "WindowsControl.Tutorial.ShortcutsIntroduction", GetTutorialStepTitle("WindowsControl.Tutorial.ShortcutsIntroduction") },
          { "WindowsControl.Tutorial.ShortcutsHighlighted", GetTutorialStepTitle("WindowsControl.Tutorial.ShortcutsHighlighted") },

          { "WindowsControl.Tutorial.DragAndDropIntroduction", GetTutorialStepTitle("WindowsControl.Tutorial.DragAndDropIntroduction") },
          { "WindowsControl.Tutorial.DragAndDropHighlighted", GetTutorialStepTitle("WindowsControl.Tutorial.DragAndDropHighlighted") },

          { "WindowsControl.Tutorial.ScrollIntroduction", GetTutorialStepTitle("WindowsControl.Tutorial.ScrollIntroduction") },
          { "WindowsControl.Tutorial.ScrollHighlighted", GetTutorialStepTitle("WindowsControl.Tutorial.ScrollHighlighted") },
          { "WindowsControl.Tutorial.ScrollStop", GetTutorialStepTitle("WindowsControl.Tutorial.ScrollStop") },

          { "WindowsControl.Tutorial.StickyTasks", GetTutorialStepTitle("WindowsControl.Tutorial.StickyTasks") },
          { "WindowsControl.Tutorial.StickyLeftClick", GetTutorialStepTitle("WindowsControl.Tutorial.StickyLeftClick") },
          { "WindowsControl.Tutorial.StickyTasksSelection", GetTutorialStepTitle("WindowsControl.Tutorial.StickyTasksSelection") },
          { "WindowsControl.Tutorial.StickyMoveCursor", GetTutorialStepTitle("WindowsControl.Tutorial.StickyMoveCursor") }
        };
      }
    }

    public bool IsEyeTrackerStatusVisible
    {
      get
      {
        return _isEyeTrackerStatusVisible;
      }
      set
      {
        _isEyeTrackerStatusVisible = value;
        NotifyPropertyChanged("IsEyeTrackerStatusVisible");
      }
    }

    private void OnMenuShown(object sender, MenuVisibilityEventArgs menuVisibilityEventArgs)
    {
      UpdateControlsVisibility();
    }

    private void OnTransitioned(object sender, TransitionEventArgs args)
    {
      UpdateControlsVisibility();
    }

    private void OnEyeTrackerConnectionChanged(object sender, IsConnectedChangedEventArgs args)
    {
      UpdateControlsVisibility();
    }

    private string GetTutorialStepTitle(string step)
    {
      // For example, WindowsControl.Tutorial.Taskbar maps to the key
      // WindowsControl.Tutorial.Taskbar.Title.
      return _localizedResources.GetTranslation(step + ".Title");
    }

    private void UpdateControlsVisibility()
    {
      // Breadcrumbs appear only on pages whose name starts with the tutorial prefix.
      IsBreadcrumbsVisible = CurrentMenuItemName.StartsWith("WindowsControl.Tutorial", StringComparison.Ordinal);
      // The status shows only while the tracker is disconnected and the page is not one of the
      // four listed; for example, Licensing hides it even when disconnected, while a tutorial page
      // shows it.
      IsEyeTrackerStatusVisible = !_stepsWithHiddenEyeTrackerStatus.Contains(CurrentMenuItemName) && !_eyeTracker.IsConnected;
    }

    private void LocalizedResourcesOnCultureChanged(object sender, CultureChangedEventArgs cultureChangedEventArgs)
    {
      // Only notifications are raised here; visibility and TutorialSteps are not recomputed on a
      // culture change.
      NotifyPropertyChanged(() => TutorialStepLabels);
      NotifyPropertyChanged(() => CurrentMenuItemTitle);
    }
  }
}
