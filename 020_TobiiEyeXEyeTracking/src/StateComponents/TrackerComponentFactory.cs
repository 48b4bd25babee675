/*
 * Creates tracker components that all share the state manager and state component manager given to
 * the constructor, both of which must be non-null.
 */
using System;
using Tobii.EyeX.Framework.States;
using Tobii.EyeX.Framework.States.Components;

namespace Tobii.EyeX.EyeTracking.StateComponents
{
	public class TrackerComponentFactory : ITrackerComponentFactory
	{
		private readonly IStateComponentManager _stateComponentManager;
		private readonly IStateManager _stateManager;

		public TrackerComponentFactory(IStateManager stateManager, IStateComponentManager stateComponentManager)
		{
			if (stateManager == null) throw new ArgumentNullException("stateManager", "stateManager cannot be null");
			if (stateComponentManager == null) throw new ArgumentNullException("stateComponentManager", "stateComponentManager cannot be null");

			_stateManager = stateManager;
			_stateComponentManager = stateComponentManager;
		}

		/// <summary>
		/// Each call builds a new unresolved component; instances are not cached by id.
		/// </summary>
		public ITrackerComponent Create(int id)
		{
			return new TrackerComponent(id, _stateComponentManager, _stateManager);
		}
	}
}
