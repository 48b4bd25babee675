/*
 * Screen tracking space, adding settable display fields such as power state, dim level and angle.
 */
namespace Tobii.EyeX.Framework.States.Components
{
	using System.Reactive.Linq;
	using Tobii.EyeX.Client;

	internal class Screen : TrackingSpace
	{
		public bool IsBuiltIn { get; set; }
		public bool IsFixedVsTracker { get; set; }
		public double Angle { get; set; }
		public bool IsOn { get; set; }
		public double DimLevel { get; set; }
	}
}
