/*
 * Builds one eye-tracking interactor for each dock region of the tracked screen's work area, and
 * raises events when one of them is activated or its highlight changes. Once the view is loaded,
 * it looks up the interactor repository for the window's handle, or creates and registers one. It
 * then rebuilds the regions whenever the tracked screen's bounds change. The interactors call back
 * into OnActivated and OnHighlightChanged, which turn those calls into this class's events.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using Caliburn.Micro;
using Tobii.EyeX.Client;
using Tobii.EyeX.Common;
using Tobii.EyeX.Common.Extensions;

namespace Tobii.EyeX.Interaction.Core.ScreenRegionSelecting.ViewModels
{
    public class ScreenRegionSelectorViewModel : Screen
    {
        private readonly IAgentLocatorManager _agentLocatorManager;
        private readonly IEyeTrackingScreenProvider _eyeTrackingScreenProvider;
        private readonly IContext _context;
        /// <summary>
        /// Null until OnViewLoaded runs.
        /// </summary>
        private EyeXInteractionInteractorRepository _interactorRepository;

        /// <summary>
        /// Its string form is used both as the repository id and as the id passed to each
        /// interactor.
        /// </summary>
        private IntPtr _windowHandle;
        /// <summary>
        /// Replaced as a whole on each rebuild, followed by a change notification so the bound view
        /// picks up the new list.
        /// </summary>
        public List<ScreenRegion> ScreenRegions { get; private set; }

        public event EventHandler<ScreenRegion> ScreenRegionActivated = delegate { };
        public event EventHandler<ScreenRegionHighlightChangedEventArgs> ScreenRegionHighlightChanged = delegate { };

        public ScreenRegionSelectorViewModel()
        {
            // Dummy values used at design time. Real values are set in OnViewLoaded.
            ScreenRegions = ScreenRegion.CreateDockRegions(new Rect(0, 0, 1000, 800)).ToList();
        }

        public ScreenRegionInteractor GetSelected()
        {
            // Returns the first interactor whose FocusType is anything other than NoFocus.
            return _interactorRepository?.Interactors.Cast<ScreenRegionInteractor>().FirstOrDefault(x => x.FocusType != FocusType.NoFocus);
        }

        protected override void OnViewLoaded(object view)
        {
            // The handle exists only after the view has loaded, so the repository cannot be set up
            // earlier.
            _windowHandle = ((System.Windows.Window) GetView()).GetHandle();
            // The as-cast yields null when the registered locator has a different type, and that
            // case also creates and adds a new repository.
            _interactorRepository = _agentLocatorManager.GetLocatorForWindow(_windowHandle) as EyeXInteractionInteractorRepository;

            if (_interactorRepository == null)
            {
                _interactorRepository = new EyeXInteractionInteractorRepository(_windowHandle.ToString());
                _agentLocatorManager.Add(_interactorRepository);
            }

            CreateScreenRegions();

            _eyeTrackingScreenProvider.TrackedScreenBoundsChanged += OnTrackedScreenChanged;
        }

        private void OnTrackedScreenChanged(object sender, ScreenBoundsChangedEventArgs e)
        {
            CreateScreenRegions();
        }

        private void CreateScreenRegions()
        {
            // The old interactors are cleared first, so a rebuild does not leave stale regions
            // next to the new ones.
            _interactorRepository.Clear(_context);
            ScreenRegions = ScreenRegion.CreateDockRegions((Rect)_eyeTrackingScreenProvider.TrackedScreen.WorkArea).ToList();
            NotifyOfPropertyChange(() => ScreenRegions);
            // The lambda captures the counter, so interactors receive 0, 1, 2 and so on in the
            // order the sequence is enumerated.
            var i = 0.0;
            IEnumerable<ScreenRegionInteractor> screenRegionInteractors = ScreenRegions.Select(screenRegion => new ScreenRegionInteractor(screenRegion, _windowHandle.ToString(), i++, OnActivated, OnHighlightChanged));
            _interactorRepository.Add(screenRegionInteractors);
        }

        private void OnHighlightChanged(ScreenRegionInteractor screenRegionInteractor, bool isHighlighted)
        {
            ScreenRegionHighlightChanged(this, new ScreenRegionHighlightChangedEventArgs(screenRegionInteractor, isHighlighted));
        }

        private void OnActivated(ScreenRegionInteractor screenRegionInteractor)
        {
            // A null interactor is raised as a null region.
            ScreenRegionActivated(this, screenRegionInteractor?.ScreenRegion);
        }
    }

    /// <summary>
    /// Pairs an interactor with whether it is now highlighted.
    /// </summary>
    public class ScreenRegionHighlightChangedEventArgs : EventArgs
    {
        public ScreenRegionInteractor ScreenRegionInteractor { get; private set; }
        public bool IsHighlighted { get; private set; }

        public ScreenRegionHighlightChangedEventArgs(ScreenRegionInteractor screenRegionInteractor, bool isHighlighted)
        {
            ScreenRegionInteractor = screenRegionInteractor;
            IsHighlighted = isHighlighted;
        }
    }
}
