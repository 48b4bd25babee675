/*
 * Contract for an attention model that takes screen-name attention and head rotation samples and
 * processes them into a status and a current region.
 */
using Tobii.EyeX.Interaction.Foundation.Streams;
using Tobii.Tech.NETCommon.Mathematics;

namespace Tobii.EyeX.Interaction.Modules.Pointers.Behaviors {
	public interface IAttentionModel {
		IScreenRegion Region { get; }
		IScreenRegion Begin(Vector2 point);
		void AddAttention(string attentionScreenDeviceName);
		void AddRotation(AggregatedHeadRotation headRotation);
		AttentionModelStatus Process();
	}
}
