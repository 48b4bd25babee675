/*
 * Two gate nodes for gaze point packets, and both pass each input through unchanged from
 * CreateOutput. The base class decides which interactors receive a packet by matching each
 * interactor's gaze point data mode against the mode given to the constructor.
 */
using System.Reactive.Linq;
using Tobii.EyeX.Framework;
using IInteractor = Tobii.EyeX.Framework.IInteractor;
using Interactor = Tobii.EyeX.Foundation.Interactor;
using Interaction = Tobii.Interaction;

namespace Tobii.EyeX.Core.Nodes
{
	class FilteredGazePointDataGatedByModeNode : GazePointDataGatedByModeNode<Foundation.TimestampedVector2Package, Foundation.TimestampedVector2Package>
	{
		public FilteredGazePointDataGatedByModeNode(Tobii.Interaction.Framework.GazePointDataMode mode, bool moreThanOneLink) : base(mode, moreThanOneLink)
		{
		}

		/// <summary>
		/// Returns the same package instance, so interactors get exactly the packet that arrived.
		/// </summary>
		protected override Foundation.TimestampedVector2Package CreateOutput(Foundation.TimestampedVector2Package input)
		{
			return input;
		}	
	}

	class UnfilteredGazePointDataGatedByModeNode : GazePointDataGatedByModeNode<Foundation.TimestampedVector2Package, Foundation.TimestampedVector2Package>
	{
		public UnfilteredGazePointDataGatedByModeNode(Tobii.Interaction.Framework.GazePointDataMode mode, bool moreThanOneLink) : base(mode, moreThanOneLink)
		{
		}

		protected override Foundation.TimestampedVector2Package CreateOutput(Foundation.TimestampedVector2Package input)
		{
			return input;
		}	
	}
}
