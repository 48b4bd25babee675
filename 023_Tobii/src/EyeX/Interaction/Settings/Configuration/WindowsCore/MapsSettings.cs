/*
 * Holds map interaction tuning: an on switch, pan start and stop delays, touch and mouse zoom
 * deltas, a continuous pan flag, a move-to-center amount and an animation step count. Each value
 * is kept as text through the inherited accessors and written with invariant culture. Doubles are
 * parsed back with invariant culture. Integers go through int.Parse with the current culture,
 * which throws on null or non-numeric text.
 */
using System.Globalization;
using Tobii.EyeX.Interaction.Settings.Framework;

namespace Tobii.EyeX.Interaction.Settings.Configuration.WindowsCore
{
	/// <summary>
	/// Maps
	/// </summary>
	public class MapsSettings: SettingsBase, IFeatureSettings
	{
		#region Constructor
		
		public MapsSettings(SettingsRoot settingsRoot): base(settingsRoot)
		{}

		#endregion

		#region Properties
		
		[Setting("False")]
		public bool Enabled
		{
			get { return System.Convert.ToBoolean(GetPropertyValue("Enabled")); }
			set { SetPropertyValue(value.ToString(CultureInfo.InvariantCulture), "Enabled"); }
		}

		[Setting("300")]
		public int MapsStartPanDelayMs
		{
			get { return int.Parse(GetPropertyValue("MapsStartPanDelayMs")); }
			set { SetPropertyValue(value.ToString(CultureInfo.InvariantCulture), "MapsStartPanDelayMs"); }
		}
		
		/// <summary>
		/// The 500 ms stop delay is 200 ms longer than the 300 ms start delay.
		/// </summary>
		[Setting("500")]
		public int MapsStopPanDelayMs
		{
			get { return int.Parse(GetPropertyValue("MapsStopPanDelayMs")); }
			set { SetPropertyValue(value.ToString(CultureInfo.InvariantCulture), "MapsStopPanDelayMs"); }
		}
		
		[Setting("15")]
		public double TouchZoomInDelta
		{
			// Parsing with invariant culture matches the setter's invariant formatting, so text
			// such as "0.033" round-trips with a dot as the decimal mark on any locale.
			get { return double.Parse(GetPropertyValue("TouchZoomInDelta"), CultureInfo.InvariantCulture); }
			set { SetPropertyValue(value.ToString(CultureInfo.InvariantCulture), "TouchZoomInDelta"); }
		}
		
		[Setting("0.033")]
		public double TouchZoomOutDelta
		{
			get { return double.Parse(GetPropertyValue("TouchZoomOutDelta"), CultureInfo.InvariantCulture); }
			set { SetPropertyValue(value.ToString(CultureInfo.InvariantCulture), "TouchZoomOutDelta"); }
		}
		
		[Setting("0.2")]
		public double MouseZoomInDelta
		{
			get { return double.Parse(GetPropertyValue("MouseZoomInDelta"), CultureInfo.InvariantCulture); }
			set { SetPropertyValue(value.ToString(CultureInfo.InvariantCulture), "MouseZoomInDelta"); }
		}
		
		/// <summary>
		/// The only negative default in this class: the mouse zoom-out delta is the zoom-in delta
		/// 0.2 with its sign flipped, while the touch pair, 15 and 0.033, differ in size instead of
		/// sign.
		/// </summary>
		[Setting("-0.2")]
		public double MouseZoomOutDelta
		{
			get { return double.Parse(GetPropertyValue("MouseZoomOutDelta"), CultureInfo.InvariantCulture); }
			set { SetPropertyValue(value.ToString(CultureInfo.InvariantCulture), "MouseZoomOutDelta"); }
		}
		
		[Setting("False")]
		public bool ContiniousPanEnabled
		{
			get { return System.Convert.ToBoolean(GetPropertyValue("ContiniousPanEnabled")); }
			set { SetPropertyValue(value.ToString(CultureInfo.InvariantCulture), "ContiniousPanEnabled"); }
		}
		
		[Setting("1.35")]
		public double MoveToCenterAmount
		{
			// 1.35 is a fraction, so this value goes through double.Parse rather than int.Parse.
			get { return double.Parse(GetPropertyValue("MoveToCenterAmount"), CultureInfo.InvariantCulture); }
			set { SetPropertyValue(value.ToString(CultureInfo.InvariantCulture), "MoveToCenterAmount"); }
		}
		
		[Setting("20")]
		public int AnimationSteps
		{
			get { return int.Parse(GetPropertyValue("AnimationSteps")); }
			set { SetPropertyValue(value.ToString(CultureInfo.InvariantCulture), "AnimationSteps"); }
		}

		#endregion
	}
}
