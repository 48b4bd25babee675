/*
 * Keeps a list of dimmable screens in step with the display configuration. The constructor
 * subscribes to display-setting changes and builds the first list. On each change a fresh
 * candidate list is built and the current screens that are gone are worked out. The candidates are
 * then merged into the existing list so that surviving screen objects are kept, and Changed is
 * raised. Dispose only unsubscribes.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Tobii.Experience.Logging.Abstractions;
using Tobii.Experience.Streaming.Domain.Actions;
using Tobii.Tech.NETCommon.ClrExtensions;
using Tobii.Tech.NETCommon.Displays;

namespace Tobii.Experience.Streaming.Actions.DimScreen
{
  public sealed class DimmableScreensManager : IDimmableScreensManager, IDisposable
  {
    private readonly IScreenManager _screenManager;
    private readonly IDimmableScreenFactory _dimmableScreenFactory;
    private readonly List<IDimmableScreen> _screens;
    public event EventHandler<DimmableScreensEventArgs> Changed;
    /// <summary>
    /// Returns a read-only wrapper over the live list, so a reference held from an earlier event
    /// still sees later updates.
    /// </summary>
    public IReadOnlyList<IDimmableScreen> Screens { get { return _screens.AsReadOnly(); } }

    public DimmableScreensManager(IScreenManager screenManager, IDimmableScreenFactory dimmableScreenFactory)
    {
      _screenManager = screenManager;
      _dimmableScreenFactory = dimmableScreenFactory;

      _screenManager.DisplaySettingsChanged += OnDisplaySettingsChanged;

      _screens = CreateScreens();
    }

    public void Dispose()
    {
      _screenManager.DisplaySettingsChanged -= OnDisplaySettingsChanged;
    }

    private void OnDisplaySettingsChanged(object sender, ScreenAndDisplayConfigurationEventArgs e)
    {
      var availableScreens = CreateScreens();
      // Must run before UpdateScreens, because UpdateScreens removes these same screens from the
      // list.
      var deactivatedScreens = GetDeactivatedScreens(availableScreens);
      UpdateScreens(availableScreens);

      Changed?.Invoke(this, new DimmableScreensEventArgs(Screens, deactivatedScreens.AsReadOnly()));
    }

    private void UpdateScreens(ICollection<IDimmableScreen> availableScreens)
    {
      // Matches by the screens' equality, so an old instance equal to a new candidate stays in the
      // list and the candidate is dropped; kept overlay screens first take the candidate's bounds.
      var activatedScreens = _screens.Where(availableScreens.Contains).ToList();
      UpdateOverlayScreenBounds(availableScreens, activatedScreens);

      _screens.RemoveAll(screen => !availableScreens.Contains(screen));
      _screens.AddRange(availableScreens.Where(a => !_screens.Contains(a)));
    }

    private static void UpdateOverlayScreenBounds(IEnumerable<IDimmableScreen> availableScreens, IEnumerable<IDimmableScreen> activatedScreens)
    {
      var availableOverlayScreens = availableScreens.OfType<IOverlayDimmableScreen>();

      activatedScreens.OfType<IOverlayDimmableScreen>().ForEach(screen =>
      {
        // Expects an overlay candidate with the same DeviceName for every kept overlay screen;
        // First throws InvalidOperationException if there is none.
        var screenInformation = availableOverlayScreens.First(newOverlayScreen => newOverlayScreen.DeviceName == screen.DeviceName);
        screen.Bounds = screenInformation.Bounds;
      });
    }

    private List<IDimmableScreen> GetDeactivatedScreens(IReadOnlyCollection<IDimmableScreen> availableScreens)
    {
      return _screens.Where(screen => !availableScreens.Contains(screen)).ToList();
    }

    private List<IDimmableScreen> CreateScreens()
    {
      var screens = new List<IDimmableScreen>();

      // Each configured screen yields exactly one entry, either WMI-dimmable or overlay-dimmable.
      foreach (var screen in _screenManager.Current.Screens.ToArray())
      {
        var s = screen;
        if (IsWmiSupportedForScreen(ref s))
        {
          this.LogDebug($"Screen {s.DeviceName} ({string.Join(", ", s.DisplayDevices.Select(d => d.DeviceInstancePath))}) WMI dimmable");
          screens.Add(_dimmableScreenFactory.CreateWmiDimmableScreen(ref s));
        }
        else
        {
          this.LogDebug($"Screen {s.DeviceName} ({string.Join(", ", s.DisplayDevices.Select(d => d.DeviceInstancePath))}) not wmi dimmable");
          screens.Add(_dimmableScreenFactory.CreateOverlayDimmableScreen(ref s));
        }
      }

      return screens;
    }

    private static bool IsWmiSupportedForScreen(ref ScreenInformation screen)
    {
      // Duplicated screens always fall back to the overlay; otherwise only the first display
      // device decides, and an empty DisplayDevices list would throw.
      return !screen.IsDuplicated && screen.DisplayDevices[0].SupportsWmiBrightness;
    }
  }
}
