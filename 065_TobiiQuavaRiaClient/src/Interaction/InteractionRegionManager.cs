using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;
using System.Windows;
using System.Windows.Media;
using System.Windows.Threading;
using Tobii.QuavaRia.Client.Interaction.Wpf;
using Tobii.QuavaRia.Client.Utilities;
using Tobii.QuavaRia.Client.Win32;
using Tobii.QuavaRia.Client.Win32.Win32Types;
using Tobii.QuavaRia.Common;
using Tobii.QuavaRia.Common.Data;

namespace Tobii.QuavaRia.Client.Interaction
{
    /// <summary>
    /// The client's regions as the server sees them.
    /// </summary>
    internal interface IRegionManager
    {
        IDictionary<InteractionRegionIdentifier, IInteractionRegion> RegisteredRegions { get; }

        void Add(IInteractionRegion region);

        void Remove(InteractionRegionIdentifier regionIdentifier);

        IInteractionRegion Find(InteractionRegionIdentifier regionIdentifier);

        void AddInteractiveWindow(IntPtr hwnd);

        void RemoveInteractiveWindow(IntPtr hwnd);

        DependencyObject FindRootGroup(DependencyObject window);

        void PushModalInteractionGroup(DependencyObject group);

        void PopModalInteractionGroup(DependencyObject group);
    }

    /// <summary>
    /// Keeps the registered regions under the ids the server knows them by, and answers the server's
    /// queries and commands on the main thread: what is at a point, focus moves and activations. While a
    /// modal group (a WPF window shown with ShowModalDialog) is pushed, only the regions inside it take part.
    /// </summary>
    internal sealed class InteractionRegionManager : IRegionManager
    {
        private readonly IErrorReportingService _errorReportingService;
        private readonly Dictionary<InteractionRegionIdentifier, IInteractionRegion> _regions = new Dictionary<InteractionRegionIdentifier, IInteractionRegion>();
        private readonly Dictionary<Guid, IInteractionRegion> _regionsById = new Dictionary<Guid, IInteractionRegion>();
        private readonly HashSet<IntPtr> _interactiveWindows = new HashSet<IntPtr>();
        private readonly List<DependencyObject> _modalGroups = new List<DependencyObject>();
        private Guid _focusedObject = Guid.Empty;

        public InteractionRegionManager(Dispatcher mainDispatcher, IErrorReportingService errorReportingService)
        {
            _errorReportingService = errorReportingService;
        }

        public event EventHandler RegisteredRegionsChanged;

        /// <summary>
        /// False until the client has registered with the server; until then no point is answered.
        /// </summary>
        public bool Enabled { get; set; }

        /// <summary>
        /// When true, a point in one of the client's windows that no region covers is left to the server's
        /// native handling; otherwise only the interactive windows are.
        /// </summary>
        public bool TreatAllWindowsAsNative { get; set; }

        public IDictionary<InteractionRegionIdentifier, IInteractionRegion> RegisteredRegions
        {
            get { return _regions; }
        }

        public void Add(IInteractionRegion region)
        {
            _regions.Add(region.RegionIdentifier, region);
            _regionsById.Add(Guid.NewGuid(), region);
            _errorReportingService.LogDebugFormat("Region added: {0}", region.RegionIdentifier);
            OnRegisteredRegionsChanged();
        }

        public void Remove(InteractionRegionIdentifier regionIdentifier)
        {
            IInteractionRegion region;
            if (!_regions.TryGetValue(regionIdentifier, out region))
            {
                return;
            }

            var id = IdOf(region);
            if (id == _focusedObject)
            {
                _focusedObject = Guid.Empty;
            }

            _regions.Remove(regionIdentifier);
            _regionsById.Remove(id);
            OnRegisteredRegionsChanged();
        }

        public IInteractionRegion Find(InteractionRegionIdentifier regionIdentifier)
        {
            IInteractionRegion region;
            return _regions.TryGetValue(regionIdentifier, out region) ? region : null;
        }

        public void AddInteractiveWindow(IntPtr hwnd)
        {
            _interactiveWindows.Add(hwnd);
        }

        public void RemoveInteractiveWindow(IntPtr hwnd)
        {
            _interactiveWindows.Remove(hwnd);
        }

        /// <summary>
        /// The window itself when one of the registered WPF regions lies in it, else null.
        /// </summary>
        public DependencyObject FindRootGroup(DependencyObject window)
        {
            var root = window as Visual;
            return root != null && _regions.Values.OfType<WindowBoundWpfInteractionRegion>().Any(r => root.IsAncestorOf(r.RegionIdentifier.Visual)) ? window : null;
        }

        public void PushModalInteractionGroup(DependencyObject group)
        {
            _modalGroups.Add(group);
        }

        public void PopModalInteractionGroup(DependencyObject group)
        {
            var index = _modalGroups.LastIndexOf(group);
            if (index >= 0)
            {
                _modalGroups.RemoveAt(index);
            }
        }

        /// <summary>
        /// The smallest enabled region whose visible geometry holds the point. With none, a point in one of
        /// this process's own windows is claimed as a group, so the server does not handle it natively,
        /// unless the window is interactive or all windows are treated as native.
        /// </summary>
        public ClientObjectData QueryPoint(Point point)
        {
            if (!Enabled)
            {
                return null;
            }

            IInteractionRegion hit = null;
            var hitBounds = Rect.Empty;
            foreach (var region in EligibleRegions().Where(r => r.Enabled != false))
            {
                var geometry = region.BoundingGeometry;
                if (geometry.FillContains(point) && (hit == null || Area(geometry.Bounds) < Area(hitBounds)))
                {
                    hit = region;
                    hitBounds = geometry.Bounds;
                }
            }

            if (hit != null)
            {
                return CreateObjectData(IdOf(hit), hit, hitBounds);
            }

            var window = User32.GetAncestor(User32.WindowFromPoint(new POINT(point)), User32.GaRoot);
            uint processId;
            User32.GetWindowThreadProcessId(window, out processId);
            if (TreatAllWindowsAsNative || _interactiveWindows.Contains(window) || processId != Process.GetCurrentProcess().Id)
            {
                return null;
            }

            return new ClientObjectData(Guid.Empty) { Type = ClientObjectType.Group };
        }

        public ClientObjectData QueryObject(Guid objectId)
        {
            IInteractionRegion region;
            if (!_regionsById.TryGetValue(objectId, out region))
            {
                return null;
            }

            return CreateObjectData(objectId, region, region.BoundingGeometry.Bounds);
        }

        /// <summary>
        /// Moves the focus to the region with the id (none for Guid.Empty): the region losing it is told
        /// first. False for an id that is not registered.
        /// </summary>
        public bool SetFocusedObject(Guid objectId)
        {
            IInteractionRegion next = null;
            if (objectId != Guid.Empty && !_regionsById.TryGetValue(objectId, out next))
            {
                return false;
            }

            IInteractionRegion previous;
            _regionsById.TryGetValue(_focusedObject, out previous);
            if (previous == next)
            {
                return true;
            }

            _focusedObject = objectId;
            if (previous != null)
            {
                previous.OnFocusLeave(next);
            }

            if (next != null)
            {
                next.OnFocusEnter(previous);
            }

            return true;
        }

        /// <summary>
        /// Press and Release show the region as being activated; Activate activates it, unless the region
        /// is disabled, cannot activate or lies outside the current modal group.
        /// </summary>
        public void ActivateObject(Guid objectId, ActivationAction action)
        {
            IInteractionRegion region;
            if (!_regionsById.TryGetValue(objectId, out region))
            {
                _errorReportingService.LogWarnFormat("Activation of unknown object {0} ignored.", objectId);
                return;
            }

            region.IsActivating = action == ActivationAction.Press;
            if (action == ActivationAction.Activate && region.Enabled != false && region.CanActivate != false && EligibleRegions().Contains(region))
            {
                region.OnActivate(ActivationSource.EyeControl);
            }
        }

        private IEnumerable<IInteractionRegion> EligibleRegions()
        {
            if (_modalGroups.Count == 0)
            {
                return _regions.Values;
            }

            var group = (Visual)_modalGroups[_modalGroups.Count - 1];
            return _regions.Values.OfType<WindowBoundWpfInteractionRegion>().Where(r => group.IsAncestorOf(r.RegionIdentifier.Visual));
        }

        private Guid IdOf(IInteractionRegion region)
        {
            return _regionsById.First(kv => kv.Value == region).Key;
        }

        private static ClientObjectData CreateObjectData(Guid objectId, IInteractionRegion region, Rect bounds)
        {
            return new ClientObjectData(objectId)
            {
                Type = ClientObjectType.Region,
                BoundingRect = bounds,
                Enabled = region.Enabled,
                DwellTime = region.DwellTime,
                CanActivate = region.CanActivate,
                ModallyExclusive = region.ModallyExclusive,
                HideFeedbackIndicator = region.HideFeedbackIndicator,
                AlwaysInteractive = region.AlwaysInteractive,
                ActivationMethod = region.ActivationMethod.HasValue
                    ? region.ActivationMethod.Value.ConvertEnumToEnum<ActivationMethod, Common.Settings.ActivationMethod>()
                    : (Common.Settings.ActivationMethod?)null
            };
        }

        private static double Area(Rect rect)
        {
            return rect.IsEmpty ? double.MaxValue : rect.Width * rect.Height;
        }

        private void OnRegisteredRegionsChanged()
        {
            var handler = RegisteredRegionsChanged;
            if (handler != null)
            {
                handler(this, EventArgs.Empty);
            }
        }
    }
}
