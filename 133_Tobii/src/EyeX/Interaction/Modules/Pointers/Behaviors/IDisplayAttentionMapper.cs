using Tobii.EyeX.Interaction.Modules.Pointers.Behaviors.Direction;

namespace Tobii.EyeX.Interaction.Modules.Pointers.Behaviors {
	/// <summary>
	/// Turns a head direction into a display index or a DisplayAttentionIndex sentinel.
	/// </summary>
	public interface IDisplayAttentionMapper {
		/// <summary>
		/// Map from a horizontal and vertical HeadDirection to an index.
		/// </summary>
		/// <param name="direction">The horizontal or vertical headdirection.</param>
		/// <returns>
		/// The corresponding index as determined by displayAttentionIndex.
		/// Invalid if the direction is invalid.
		/// -1 if the input is not fully horizontal or vertical.
		/// </returns>
		int Map(HeadDirection direction);
	}
}
