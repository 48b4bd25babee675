/*
 * Receives the three screen time features by constructor injection. When RegisterFeaturesIn is
 * called, it hands each feature to the feature toggler together with a selector that picks that
 * feature's own section of the Screentime settings, so the toggler can tie each runnable to its
 * matching settings.
 */
using Tobii.EyeX.Interaction.Core;
using Tobii.EyeX.Interaction.Core.FeatureToggling;
using Tobii.EyeX.Interaction.Settings.Configuration;
using Tobii.EyeX.Interaction.Settings.Framework;

namespace Tobii.EyeX.Interaction.Modules.ScreenTime;

public class ScreenTimeModule : IModule
{
    private readonly DistanceToScreenFeature _distanceToScreenFeature;
    private readonly MovementFeature _movementFeature;
    private readonly ScreenBreaksFeature _screenBreaksFeature;

    /// <summary>
    /// Instances come from the container registrations in ScreenTimeInstaller.
    /// </summary>
    public ScreenTimeModule (
        DistanceToScreenFeature distanceToScreenFeature,
        MovementFeature movementFeature,
        ScreenBreaksFeature screenBreaksFeature)
    {
        _distanceToScreenFeature = distanceToScreenFeature;
        _movementFeature = movementFeature;
        _screenBreaksFeature = screenBreaksFeature;       
    }

    public void RegisterFeaturesIn (IFeatureToggler featureToggler)
    {
        featureToggler.RegisterRunnable (_distanceToScreenFeature, settings => settings.Screentime.DistanceToScreen);
        featureToggler.RegisterRunnable (_movementFeature, settings => settings.Screentime.Movement);
        featureToggler.RegisterRunnable (_screenBreaksFeature, (settings) => settings.Screentime.ScreenBreaks);
    }
}
