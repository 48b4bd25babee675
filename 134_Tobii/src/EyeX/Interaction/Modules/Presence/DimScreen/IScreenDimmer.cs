/*
 * Contract that DimScreenFeature drives. It sets a normalized target brightness, where 1 means
 * full, supports reset and synchronize, and reports finished changes overall and per screen, with
 * separate fade-in and fade-out durations.
 */
namespace Tobii.EyeX.Interaction.Modules.Presence.DimScreen
{
	using System;
	using System.Collections.Generic;

	public interface IScreenDimmer : IDisposable
	{
		event EventHandler<BrightnessChangeEventArgs> BrightnessChangeFinished;
		event EventHandler<ScreenBrightnessChangeEventArgs> BrightnessScreenChangeFinished;

		bool SetNormalizedTargetBrightness(double value);

		bool Synchronize();

		bool Reset();

		void SetExcludedScreens(IEnumerable<string> screenDeviceNames);

		TimeSpan FadeInDuration { get; set; }
		TimeSpan FadeOutDuration { get; set; }
	}
}
