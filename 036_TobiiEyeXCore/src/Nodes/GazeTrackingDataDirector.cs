/*
 * Leaf node that mirrors gaze tracking status into the state manager under "status.gazeTracking".
 * It publishes the not-tracked value at construction and afterwards only when the value changes.
 * It also answers state queries for that single path from its cached value.
 */
using System.Collections.Generic;
using System.Threading.Tasks;
using Tobii.EyeX.Core.Nodes.Base;
using Tobii.EyeX.Framework;
using Tobii.EyeX.Framework.States;
using Tobii.Interaction.Framework;

namespace Tobii.EyeX.Core.Nodes
{
	class GazeTrackingDataDirector : LeafNode<TimestampedGazeTrackingData>, IStateProvider
	{
		private readonly IStateManager _stateManager;
		GazeTracking _gazeTrackingData = GazeTracking.GazeNotTracked;

		public GazeTrackingDataDirector(IStateManager stateManager)
		{
			_stateManager = stateManager;
			WantsData = true;

			_stateManager.SetState(StateBag.CreateForValue("status.gazeTracking", _gazeTrackingData));
		}

		public override void OnDataReceived(TimestampedGazeTrackingData data)
		{
			// Repeated equal values skip SetState, so state listeners see only real transitions.
			if (data.Data == _gazeTrackingData)
			{
				return;
			}

			_gazeTrackingData = data.Data;
			_stateManager.SetState(StateBag.CreateForValue("status.gazeTracking", _gazeTrackingData));
		}

		public Task<IStateBag> GetState(PropertyPath pathToState)
		{
			if (pathToState.Equals((PropertyPath)"status.gazeTracking"))
			{
				return Task.FromResult((IStateBag) StateBag.CreateForValue("status.gazeTracking", _gazeTrackingData));
			}

			// Any other path gets a completed task holding null.
			return Task.FromResult((IStateBag)null);
		}

		public IEnumerable<PropertyPath> ProvidesPaths => new List<PropertyPath> { @"status.gazeTracking" };
	}
}
