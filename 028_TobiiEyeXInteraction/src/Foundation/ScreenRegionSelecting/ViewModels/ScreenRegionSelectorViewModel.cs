/*
 * Builds dock-style screen regions over the tracked screen's work area and registers a gaze
 * interactor for each one, turning focus and activation into events. When the view loads, it binds
 * an agent to the window, creates the regions, and rebuilds them whenever tracked display settings
 * change. Selected holds the last region that gained tentative or full focus.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using Caliburn.Micro;
using Tobii.EyeX.Common.Extensions;
using Tobii.EyeX.Interaction.Core.Extensions;
using Tobii.EyeX.Interaction.TemporaryCommon;
using Tobii.Interaction;

namespace Tobii.EyeX.Interaction.Foundation.ScreenRegionSelecting.ViewModels
{
    public class ScreenRegionSelectorViewModel : Screen
    {
        private readonly IEyeTrackingScreenProvider _eyeTrackingScreenProvider;
        private readonly IHost _host;
        private IntPtr _windowHandle;
        private VirtualInteractorAgent _agent;

        public List<ScreenRegion> ScreenRegions { get; private set; }

        /// <summary>
        /// Both events start with empty handlers, so the Invoke calls below need no null check.
        /// </summary>
        public event EventHandler<ScreenRegion> ScreenRegionActivated = (a, b) => { };
        public event EventHandler<ScreenRegionHighlightChangedEventArgs> ScreenRegionHighlightChanged = (a, b) => { };

        public ScreenRegion Selected { get; private set; }

        /// <summary>
        /// Builds regions over a fixed 1000 by 800 rectangle and sets no screen provider or host.
        /// </summary>
        public ScreenRegionSelectorViewModel()
        {
            ScreenRegions = ScreenRegion.CreateDockRegions(new Rect(0, 0, 1000, 800)).ToList();
        }

        public ScreenRegionSelectorViewModel(IEyeTrackingScreenProvider eyeTrackingScreenProvider, IHost host)
        {
            _eyeTrackingScreenProvider = eyeTrackingScreenProvider;
            _host = host;
        }

        protected override void OnViewLoaded(object view)
        {
            // The window handle must exist before the agent is created, and the agent must exist
            // before CreateScreenRegions, which adds interactors to it.
            _windowHandle = ((Window)GetView()).GetHandle();
            _agent = _host.InitializeUnboundAgent(_windowHandle, "Screen Region Selector");

            CreateScreenRegions();

            _eyeTrackingScreenProvider.TrackedDisplaySettingsChanged += OnTrackedScreenChanged;
        }

        private void OnTrackedScreenChanged(object sender, TrackedScreenAndDisplayConfigurationEventArgs e)
        {
            CreateScreenRegions();
        }

        private void CreateScreenRegions()
        {
            ScreenRegions = ScreenRegion.CreateDockRegions(_eyeTrackingScreenProvider.TrackedScreen().WorkArea.ToNewRectangle()).ToList();

            foreach (var screenRegion in ScreenRegions)
            {
                // Each lambda captures its own screenRegion, because the foreach variable is a
                // fresh variable on every iteration.
                _agent.AddInteractorFor(screenRegion.InteractorTentativeGazeBounds.ToEyeXRectangle()).WithActivatable(
                    x => x.WhenFocusChanged((interactorid, hastentativefocus, hasfocus) =>
                    {
                        // Losing focus does not clear Selected, but the highlight event still
                        // fires, with both flags false.
                        if (hastentativefocus || hasfocus)
                        {
                            Selected = screenRegion;
                        }
                        ScreenRegionHighlightChanged.Invoke(this, new ScreenRegionHighlightChangedEventArgs(screenRegion, hastentativefocus, hasfocus));
                    })
                    .WhenActivated(_ =>
                    {
                        ScreenRegionActivated.Invoke(this, screenRegion);
                    }));
            }

            // The list is replaced rather than modified, so bound views need this notice to
            // refresh.
            NotifyOfPropertyChange(() => ScreenRegions);
        }
    }
}
