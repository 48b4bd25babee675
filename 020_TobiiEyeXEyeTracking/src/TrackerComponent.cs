/*
 * Represents one eye tracker, identified by a numeric id, and exposes its capabilities and power
 * controls as reads and writes on state paths held by a state component manager. The constructor
 * lists the paths the tracker needs and the composed path it provides. ResolveDependencies must
 * succeed once before Uri is set. After that, a second provided path keyed by a sanitized form of
 * that Uri is added. Activation calls go through resolution, and the capability properties query
 * the manager on every access.
 */
using System;
using System.Collections.Generic;
using Tobii.EyeX.EyeTracking.DevicesCommunication;
using Tobii.EyeX.Framework.States;
using Tobii.EyeX.Framework.States.Components;

namespace Tobii.EyeX.EyeTracking
{
	internal class TrackerComponent : IComposedStateComponent, IDependingStateComponent
	{
		private readonly IStateComponentManager _stateComponentManager;
		private readonly List<PropertyPath> _componentForPaths = new List<PropertyPath>();
		/// <summary>
		/// Set only after resolution succeeds, so later calls skip the manager and the URL-keyed
		/// path is never added twice.
		/// </summary>
		private bool _resolved;

		public TrackerComponent(int id, IStateComponentManager stateComponentManager)
		{
			_stateComponentManager = stateComponentManager;
			Id = id;
			NeedsPaths = new List<PropertyPath>
			{
				"{" + id + "}.component.tracker.lowlevel.deviceDescriptor",
				"{" + id + "}.component.tracker.physical.isBuiltIn",
				"{" + id + "}.component.tracker.capabilities.gaze",
				"{" + id + "}.component.tracker.capabilities.wakeOnGaze",
				"{" + id + "}.component.tracker.capabilities.serviceChannel",
				"{" + id + "}.component.tracker.signal.power.cycle",
				"{" + id + "}.component.tracker.signal.power.setState",
			}; 
			_componentForPaths.Add("{" + id + "}.component.composed.tracker");
		}

		public IEnumerable<PropertyPath> NeedsPaths { get; private set; }
		public IEnumerable<PropertyPath> ComponentForPaths { get { return _componentForPaths; } }

		public bool ResolveDependencies()
		{
			if (_resolved)
			{
				return true;
			}

			// The cast selects the IComposedStateComponent overload. On failure nothing is cached,
			// so the next call tries again.
			if (!_stateComponentManager.Resolve((IComposedStateComponent)this))
			{
				return false;
			}

			Uri = new Uri(_stateComponentManager.GetStateValue<DeviceDescriptor>("{" + Id + "}.component.tracker.lowlevel.deviceDescriptor").Url);
			var safeUrl = Uri.AbsoluteUri.Replace('.', '_').Replace('/', '_');
			_componentForPaths.Add("{" + safeUrl + "}.component.composed.tracker");
			_resolved = true;
			return true;
		}

		public int Id { get; private set; }

		public bool SetIsActive()
		{
			// If resolution fails, IsActive stays unchanged and false is returned.
			if (ResolveDependencies())
			{
				IsActive = true;
				return true;
			}
			return false;
		}

		public bool SetIsInactive()
		{
			if (ResolveDependencies())
			{
				IsActive = false;
				return true;
			}
			return false;
		}

		public bool IsActive { get; private set; }
		public int PrimaryTrackingSpace { get; set; }
		public Uri Uri { get; private set; }
		/// <summary>
		/// No value is cached here, so each read reflects the manager's current state.
		/// </summary>
		public bool IsBuiltIn { get { return _stateComponentManager.GetStateValue<bool>("{" + Id + "}.component.tracker.physical.isBuiltIn"); } }
		public bool HasGaze { get { return _stateComponentManager.GetStateValue<bool>("{" + Id + "}.component.tracker.capabilities.gaze"); } }
		public bool SupportsLowPowerPresence
		{
			get { return _stateComponentManager.GetStateValue<bool>("{" + Id + "}.component.tracker.capabilities.lowPowerPresence"); }
		}
		public bool SupportsWakeOnGaze { get { return _stateComponentManager.GetStateValue<bool>("{" + Id + "}.component.tracker.capabilities.wakeOnGaze"); } }
		public bool SupportsServiceChannel { get { return _stateComponentManager.GetStateValue<bool>("{" + Id + "}.component.tracker.capabilities.serviceChannel"); } }

		public void PowerCycle()
		{
			// Writing true to the cycle path is the signal. No resolution step runs first.
			_stateComponentManager.SetStateValue("{" + Id + "}.component.tracker.signal.power.cycle", true);
		}

		public void SetPowerState(TrackerPowerState state)
		{
			_stateComponentManager.SetStateValue("{" + Id + "}.component.tracker.signal.power.setState", state);
		}
	}
}
