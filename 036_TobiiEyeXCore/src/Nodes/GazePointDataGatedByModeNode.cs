/*
 * Base gate that passes data only to interactors with a gaze point data behavior whose mode equals
 * this node's mode. Subclasses supply the output conversion through CreateOutput.
 */
using System.Linq;
using Tobii.EyeX.Common.PropertyBag;
using Tobii.Tech.NETCommon.Timing;
using Tobii.EyeX.Framework;
using Tobii.Interaction.Framework;

namespace Tobii.EyeX.Core.Nodes
{
	abstract class GazePointDataGatedByModeNode<TData, TData2> : InteractorsWithDataGatedByConditionNode<TData, TData2>
	where TData : ITimestampedData
	{
		private readonly GazePointDataMode _mode;

		protected GazePointDataGatedByModeNode(GazePointDataMode mode, bool moreThanOneLink) : base(moreThanOneLink)
		{
			_mode = mode;
		}

		protected override bool EvaluateInteractor(IInteractor interactor)
		{
			// An interactor with several gaze point data behaviors qualifies if any one of them
			// matches the mode.
			return interactor.Behaviors.Any(behavior => behavior.BehaviorType == BehaviorType.GazePointData
			                           && behavior.Data.GetValue<GazePointDataMode>("GazePointDataMode") == _mode);
		}	
	}

}
