/*
 * Loads an overlay, either from a file through an OverlayProvider or as a ready object, and tracks
 * its current page. Play turns each region of that page into a pixel-space OverlaysRegion and
 * registers it with three callbacks built from the OverlaysActionFactory: one for focus, one for
 * unfocus and one for activation. Stop removes the registrations, releases any held inputs and
 * runs pending unfocus actions. Focus or activation callbacks can switch the current page and
 * raise OverlayPageUpdated. Callers must call Load before Play, because Play with no overlay only
 * logs a warning.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Briteza.Overlays.Core.Logging;
using Briteza.Overlays.Core.Models.Overlays;
using Briteza.Overlays.Core.Models.Overlays.Regions.Commands;
using Briteza.Overlays.Core.Models.Providers;
using Briteza.Overlays.Core.Models.Types;
using Briteza.Overlays.Core.Utils;
using Briteza.Overlays.Core.Utils.Extensions;
using Briteza.Overlays.Player.Models.IO;
using Briteza.Overlays.Player.Models.Region;
using Briteza.Overlays.Player.Models.Screen;
using Action = System.Action;

namespace Briteza.Overlays.Player.Models
{
    /// <summary>
    /// Used for overlay management and displaying.
    /// </summary>
    public class OverlaysPlayer : DisposableBase, IOverlaysPlayer
    {
        private const string ClassId = nameof(OverlaysPlayer);
        
        private readonly ILog _log;
        private readonly IOverlaysRegionInteraction _regionInteraction;
        /// <summary>
        /// Owned by this player; it is created in the constructor and disposed in Dispose.
        /// </summary>
        private readonly OverlaysActionFactory _actionFactory;
        private readonly IOverlayProvider _overlayProvider;
        private readonly IOverlaysScreenProvider _screenProvider;
        private readonly IOverlaysGazeProvider _gazeProvider;

        private readonly List<OverlaysRegion> _activeRegions;
        /// <summary>
        /// Holds unfocus actions for regions that are currently focused, so Stop can release their
        /// held inputs even when no unfocus callback follows.
        /// </summary>
        private readonly HashSet<Action> _abortActions;
        private Overlay _currentOverlay;
        private OverlayPage _currentOverlayPage;

        /// <summary>
        /// Creates an instance of this class.
        /// </summary>
        /// <param name="regionInteraction">The instance of the overlays region interaction instance.</param>
        /// <param name="log">The logger instance.</param>
        /// <param name="keyboard">The overlays keyboard.</param>
        /// <param name="mouse">The overlays mouse.</param>
        /// <param name="screenProvider">The screen provider.</param>
        /// <param name="gazeProvider">The gaze provider.</param>
        public OverlaysPlayer(ILog log, IOverlaysRegionInteraction regionInteraction, IOverlaysKeyboard keyboard, IOverlaysMouse mouse, IOverlaysScreenProvider screenProvider, IOverlaysGazeProvider gazeProvider)
        {
            _log = log;
            _regionInteraction = regionInteraction;
            _screenProvider = screenProvider;
            _gazeProvider = gazeProvider;

            _actionFactory = new OverlaysActionFactory(log, mouse, keyboard, screenProvider, gazeProvider);
            _overlayProvider = new OverlayProvider(log);

            _abortActions = [];
            _activeRegions = [];
        }
        
        /// <inheritdoc />
        public event EventHandler OverlayPageUpdated;

        /// <inheritdoc />
        /// <summary>Gets the name of the current overlay page.</summary>
        public string OverlayPageName => _currentOverlayPage?.Name ?? string.Empty;

        /// <inheritdoc />
        /// <summary>Defines the file extension used for overlay files in <see cref="OverlaysPlayer"/>.</summary>
        public string OverlayFileExtension => "ovl";

        /// <inheritdoc />
        public IEnumerable<OverlaysRegion> ActiveRegions => _activeRegions;

        /// <inheritdoc />
        public bool IsRunning { get; private set; }

        /// <inheritdoc />
        public string CurrentOverlayFilePath { get; private set; }

        /// <inheritdoc />
        public void Load(string filePath)
        {
            _log.DebugCallerData(ClassId, $"FilePath=[{filePath}]");
            // The provider may return null; the current page then becomes null too, and Play will
            // warn and do nothing.
            _currentOverlay = _overlayProvider.Load(filePath);
            _currentOverlayPage = _currentOverlay?.Pages.FirstOrDefault();
            // The path is only updated on success, so after a failed load it still shows the
            // previous file while _currentOverlay is null.
            if (_currentOverlay != null)
                CurrentOverlayFilePath = filePath;
        }

        /// <inheritdoc />
        public void Load(Overlay overlay)
        {
            // Logs the previous file path, because the path is cleared below.
            _log.TraceCallerData(ClassId, $"CurrentOverlay=[{CurrentOverlayFilePath}]");
            _currentOverlay = overlay;
            _currentOverlayPage = _currentOverlay.Pages.FirstOrDefault();
            CurrentOverlayFilePath = null;
        }

        /// <inheritdoc />
        public void Unload()
        {
            _log.DebugCallerData(ClassId);
            Stop();
            _currentOverlay = null;
            _currentOverlayPage = null;
            CurrentOverlayFilePath = null;
        }

        /// <inheritdoc />
        public void Play()
        {
            //Overlay file not loaded.
            if (_currentOverlay == null)
            {
                _log.WarnCallerData(ClassId, "No overlay has been loaded.");
                return;
            }
            
            _log.TraceCallerData(ClassId, $"CurrentOverlay=[{CurrentOverlayFilePath}]");
            // Clears earlier registrations and held inputs first, so that calling Play again does
            // not register each region twice.
            Stop();

            //Nothing to play.
            if (_currentOverlayPage == null || !_currentOverlayPage.Regions.Any())
                return;

            // Only the current page is registered, which is the first page after Load or the page
            // LoadPage chose.
            foreach (global::Briteza.Overlays.Core.Models.Overlays.Regions.Region region in _currentOverlayPage.Regions)
            {
                //Setting label, color, and size.
                _log.TraceCallerData(ClassId, $"Adding region. Region=[{region?.Position}, {region?.Size}]");
                
                //Nothing to do.
                if (region?.Action?.Trigger is null)
                    continue;

                // Region position and size are converted to pixels by the screen provider before
                // the region is built.
                Rectangle newRectangle = new(_screenProvider.GetPixelPosition(region.Position), _screenProvider.GetPixelSize(region.Size));

                // ContinuousActivation is false for Focus and Hold, and true for every other
                // trigger type, such as None.
                OverlaysRegionConfig regionConfig = new()
                                                    {
                                                        TriggerType = region.Action.Trigger.Type,
                                                        ContinuousActivation = region.Action.Trigger.Type switch
                                                                               {
                                                                                   Core.Models.Overlays.Regions.Triggers.TriggerType.Focus => false,
                                                                                   Core.Models.Overlays.Regions.Triggers.TriggerType.Hold => false,
                                                                                   _ => true,
                                                                               },
                                                        DwellTime = region.Action.Trigger.DwellTime
                                                    };

                // When UserInterface is missing, the region has no label, shows no background and
                // uses an opacity of 1.0.
                OverlaysRegionUserInterface regionUserInterface = new()
                                                            {
                                                                Label = region.UserInterface?.Label,
                                                                ShowLabel = region.UserInterface?.ShowLabel ?? false,
                                                                ShowBackground = region.UserInterface?.ShowBackground ?? false,
                                                                Opacity = region.UserInterface?.Opacity ?? 1.0, 
                                                            };
                    
                OverlaysRegion overlaysRegion = new(newRectangle, regionConfig, regionUserInterface);

                _regionInteraction.RegisterRegion(overlaysRegion,
                                                  () =>
                                                  {
                                                      // For triggers other than Hold, UnfocusAction
                                                      // returns null, so a null entry is stored; Stop
                                                      // skips it through the null-conditional invoke.
                                                      _abortActions.Add(_actionFactory.UnfocusAction(region.Action));
                                                      // Focus triggers send their input once, while Hold
                                                      // triggers add keys or buttons to the factory's held
                                                      // sets and press them.
                                                      _actionFactory.FocusAction(region.Action)?.Invoke();
                                                      
                                                      // Focus-triggered regions navigate as soon as they
                                                      // are focused, after their input has run.
                                                      if (region.Action.Trigger.Type is Core.Models.Overlays.Regions.Triggers.TriggerType.Focus && region.Action.NavigateToPageId != Guid.Empty)
                                                          LoadPage(region.Action.NavigateToPageId);
                                                  },
                                                  () =>
                                                  {
                                                      // Removes the matching pending unfocus action so
                                                      // that Stop does not run it a second time after this
                                                      // callback has released the input.
                                                      _abortActions.RemoveWhere(a => (Delegate)a == (Delegate)_actionFactory.UnfocusAction(region.Action));
                                                      _actionFactory.UnfocusAction(region.Action)?.Invoke();
                                                  },
                                                  () =>
                                                  {
                                                      // ActivationAction returns an action only for
                                                      // TriggerType.None, so other trigger types run no
                                                      // input here.
                                                      _actionFactory.ActivationAction(region.Action)?.Invoke();
                                                      
                                                      // Navigation on activation does not check the
                                                      // trigger type, so any region with a non-empty
                                                      // NavigateToPageId changes the page when activated.
                                                      if (region.Action.NavigateToPageId != Guid.Empty)
                                                          LoadPage(region.Action.NavigateToPageId);
                                                  });
                
                _activeRegions.Add(overlaysRegion);
            }
            
            // Gaze tracking starts only after all regions are registered; a page with no regions
            // returns earlier, so IsRunning stays false.
            _gazeProvider.Start();
            IsRunning = true;
        }

        /// <inheritdoc />
        public void Stop()
        {
            _log.TraceCallerData(ClassId);

            // Stops gaze and removes the region registrations before releasing inputs, so no new
            // region callbacks come from them while held keys and buttons are cleared.
            _gazeProvider.Stop();
            _regionInteraction.ClearRegions();
            // Releases every key and button the factory still tracks, and stops continuous
            // scrolling.
            _actionFactory.Stop();
            _activeRegions.Clear();

            // Runs each stored unfocus action once, then clears the set so a later Stop does not
            // repeat them.
            _abortActions.ToList().ForEach(action => action?.Invoke());
            _abortActions.Clear();

            IsRunning = false;
        }

        /// <inheritdoc />
        protected override void Dispose(bool disposeManaged)
        {
            base.Dispose(disposeManaged);

            // Finalizer-path disposal skips Unload, because Unload touches other managed objects.
            if (!disposeManaged)
                return;

            // Unload calls Stop, so held inputs are released before the factory and its workers
            // are disposed.
            Unload();
            _actionFactory.Dispose();
        }

        /// <summary>Loads the page for the specified identifier.</summary>
        /// <param name="id">The page identifier.</param>
        private void LoadPage(Guid id)
        {
            if (id == Guid.Empty)
                return;
            
            // A page id that is not in the current overlay leaves the page unchanged and raises no
            // event.
            OverlayPage page = _currentOverlay.Pages.FirstOrDefault(page => page.Id == id);
            if (page == null)
                return;

            _currentOverlayPage = page;
            // Listeners get null event args and must read OverlayPageName to learn the new page;
            // this method does not register the new page's regions.
            OverlayPageUpdated?.Invoke(this, null);
        }
    }
}
