/*
 * Display attention model contract: set the screens and tracked index, feed head position and
 * rotation samples, read Data, and call Reset.
 */
using Tobii.EyeX.Interaction.Foundation.Streams;
using Tobii.Tech.NETCommon.Displays;

namespace Tobii.EyeX.Interaction.Modules.Pointers.Behaviors {
	public interface IDisplayAttentionModel {
		void SetScreens(ScreenInformation[] screens, int trackedScreenIndex);

		DisplayAttentionData Data { get; }

		void AddHeadPosition(AggregatedHeadPosition position);

		void AddHeadRotation(AggregatedHeadRotation rotation);

		void Reset();
	}
}
