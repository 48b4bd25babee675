using Tobii.Tech.NETCommon.Mathematics;

namespace Tobii.EyeX.Interaction.Modules.Pointers.Behaviors {
	/// <summary>
	/// Describes one screen region: its work area, its place in the layout and its scaling.
	/// </summary>
	public interface IScreenRegion {
		string ScreenId { get; }
		Rectangle WorkArea { get; }
		bool Primary { get; }
		RegionPosition Position { get; }
		Vector2 Ratio { get; }
		Vector2 Scaling { get; }
		Rectangle DiuWorkArea { get; }

		/// <summary>
		/// How many degrees is the horizontal pan-out. e.g. count how many degrees it takes from moving from the left screen, to the main screen to the right screen.
		/// This is used to be able to predictably position the cursor when panning.
		/// </summary>
		double HorizonalDegreeWeight { get; }
	}
}
