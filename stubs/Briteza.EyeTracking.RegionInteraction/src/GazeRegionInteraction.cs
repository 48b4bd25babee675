// Stands in for the host app's gaze region interaction engine (the host is not in the tree): focus follows the
// gaze point; a region activates at once (Immediately) or after its dwell time.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using Briteza.EyeTracking.Core.EyeTracker;
using Briteza.EyeTracking.RegionInteraction.Models.Activation;
using Briteza.EyeTracking.RegionInteraction.Models.EventArgs;

namespace Briteza.EyeTracking.RegionInteraction
{
    public class GazeRegionInteraction : IRegionInteraction
    {
        private readonly object _lock = new();
        private readonly Dictionary<object, InteractionRegion> _regions = new();
        private InteractionRegion _focused;
        private DateTime _dwellStart;
        private bool _dwellDone;

        public GazeRegionInteraction(IEyeTracker eyeTracker)
        {
            eyeTracker.FilteredGazePoint += (_, e) => OnGazePoint(e.PointOnScreen);
        }

        public InteractionRegion Add(object element, Rect area, IFeedback feedback)
        {
            if (area.IsEmpty || area.Width <= 0 || area.Height <= 0)
                return null;

            var region = new InteractionRegion(area, feedback);
            lock (_lock)
                _regions[element] = region;
            return region;
        }

        public void Remove(object element)
        {
            lock (_lock)
            {
                if (_regions.TryGetValue(element, out var region) && region == _focused)
                    _focused = null;
                _regions.Remove(element);
            }
        }

        public void Clear()
        {
            lock (_lock)
            {
                _regions.Clear();
                _focused = null;
            }
        }

        public InteractionRegion GetRegion(object element)
        {
            lock (_lock)
                return _regions.TryGetValue(element, out var region) ? region : null;
        }

        public void AddFocusChangedCallback(object element, EventHandler<FocusChangedEventArgs> callback)
        {
            var region = GetRegion(element);
            if (region != null)
                region.FocusChanged += callback;
        }

        public void AddActivationCallback(object element, EventHandler<ActivationEventArgs> callback)
        {
            var region = GetRegion(element);
            if (region != null)
                region.Activated += callback;
        }

        private void OnGazePoint(Point point)
        {
            InteractionRegion lost = null, gained = null, activated = null;
            lock (_lock)
            {
                var hit = _regions.Values.FirstOrDefault(region => region.Area.Contains(point));
                if (hit != _focused)
                {
                    lost = _focused;
                    gained = _focused = hit;
                    _dwellStart = DateTime.UtcNow;
                    _dwellDone = false;
                    if (hit?.ActivationMethod == ActivationMethod.Immediately)
                    {
                        activated = hit;
                        _dwellDone = true;
                    }
                }
                else if (hit != null && !_dwellDone && (DateTime.UtcNow - _dwellStart).TotalMilliseconds >= hit.DwellTime)
                {
                    activated = hit;
                    _dwellStart = DateTime.UtcNow;
                    _dwellDone = hit.ContinuousActivationEnabled != true;
                }
            }

            lost?.SetFocus(false);
            gained?.SetFocus(true);
            activated?.Activate();
        }
    }
}
