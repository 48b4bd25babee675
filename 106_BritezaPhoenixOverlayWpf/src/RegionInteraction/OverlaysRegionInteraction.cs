/*
 * Turns Overlays regions into gaze-interactive WPF controls. RegisterRegion builds an
 * OverlaysRegionControl for each region and positions it on a canvas. It then registers the
 * control with the region interaction, together with a feedback object and callbacks for focus and
 * activation, and keeps it in the observable Regions collection. The activation method, dwell time
 * and continuous activation come from the region config, except that immediate trigger types
 * override them. GetActivationMethodFunction resolves the activation method used by the feedback,
 * falling back to the user setting. ClearRegions empties both the interaction registrations and
 * the control collection together.
 */
using System;
using System.Collections.ObjectModel;
using Briteza.Common.Extensions;
using Briteza.Common.Logging;
using Briteza.EyeTracking.RegionInteraction;
using Briteza.EyeTracking.RegionInteraction.Models.Activation;
using Briteza.EyeTracking.RegionInteraction.Models.EventArgs;
using Briteza.Overlays.Core.Models.Overlays.Regions.Triggers;
using Briteza.Overlays.Player.Models.Region;
using Briteza.Phoenix.EyeTracking.RegionInteraction.Wpf.Feedbacks;
using Briteza.Phoenix.EyeTracking.RegionInteraction.Wpf.Utils.Extensions;
using Briteza.Phoenix.Overlay.Wpf.Utils.Extensions;
using Briteza.Phoenix.Overlay.Wpf.Views;
using Briteza.Phoenix.Settings;
using Briteza.Phoenix.Wpf.Common.Utils;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Threading;
using LogExtensions = Briteza.Common.Logging.LogExtensions;

namespace Briteza.Phoenix.Overlay.Wpf.RegionInteraction;

///<summary>An implementation of <see cref="IOverlaysRegionInteraction"/>.</summary>
public class OverlaysRegionInteraction : IExtendedOverlaysRegionInteraction
{
    ///<summary>A class identifier used for logging.</summary>
    private const string ClassId = nameof(OverlaysRegionInteraction);

    ///<summary>The application logger.</summary>
    private readonly ILog _log;
    ///<summary>The region interaction.</summary>
    private readonly IRegionInteraction _regionInteraction;
    ///<summary>The settings provider.</summary>
    private readonly ISettingsProvider _settingsProvider;

    ///<summary>Initializes an instance of the <see cref="OverlaysRegionInteraction"/> class.</summary>
    ///<param name="log">The logger.</param>
    ///<param name="regionInteraction">The region interaction.</param>
    ///<param name="settingsProvider">The settings provider.</param>
    public OverlaysRegionInteraction(ILog log, IRegionInteraction regionInteraction, ISettingsProvider settingsProvider)
    {
        _log = log;
        _regionInteraction = regionInteraction;
        _settingsProvider = settingsProvider;

        // Regions is filled by RegisterRegion and emptied only by ClearRegions.
        Regions = new();
    }

    ///<summary>Gets the registered regions.</summary>
    public ObservableCollection<OverlaysRegionControl> Regions { get; }

    ///<inheritdoc/>
    public object RegisterRegion(OverlaysRegion region, Action focusAction, Action unfocusAction, Action activationAction)
    {
        if (region is null) throw new ArgumentNullException(nameof(region));

        var area = region.Area;
        // When UserInterface is null, the control gets opacity 0 and a collapsed label and
        // background.
        var regionControl = new OverlaysRegionControl
        {
            Width = area.Width.ToDiu(),
            Height = area.Height.ToDiu(),
            Opacity = region.UserInterface?.Opacity ?? 0d,
            Label = region.UserInterface?.Label,
            LabelVisibility = region.UserInterface?.ShowLabel ?? false ? Visibility.Visible : Visibility.Collapsed,
            BackgroundVisibility = region.UserInterface?.ShowBackground ?? false ? Visibility.Visible : Visibility.Collapsed
        };
        // SetTriggerType rebuilds the control's storyboards, so the animations match the trigger
        // type before any feedback can run.
        regionControl.SetTriggerType(region.RegionConfig.TriggerType);

        // The visual position uses the area converted with ToDiu, while the interaction rectangle
        // below is built from the unconverted area.
        Canvas.SetLeft(regionControl, area.X.ToDiu());
        Canvas.SetTop(regionControl, area.Y.ToDiu());

        RegisterRegion(regionControl, region, focusAction, unfocusAction, activationAction);
        // The control is added and returned even when the inner registration fails, so it is shown
        // but has no gaze callbacks.
        Regions.Add(regionControl);

        return regionControl;
    }

    ///<inheritdoc/>
    public void ClearRegions()
    {
        _regionInteraction.Clear();
        Regions.Clear();
    }

    //---------------------------------------------------------------------------------------------

    ///<summary>Registers region.</summary>
    ///<param name="element">The element.</param>
    ///<param name="overlaysRegion">The overlayRegion.</param>
    ///<param name="focusAction">The focus change action.</param>
    ///<param name="unfocusAction">The unfocus change action.</param>
    ///<param name="activationAction">The activation action.</param>
    private void RegisterRegion(FrameworkElement element,
                                OverlaysRegion overlaysRegion,
                                Action focusAction,
                                Action unfocusAction,
                                Action activationAction)
    {
        // Removes the element first, so a repeated registration of the same element starts from a
        // fresh entry.
        _regionInteraction.Remove(element);

        // The feedback receives GetActivationMethodFunction so it can resolve the activation
        // method of this element each time it runs.
        var feedback = new Feedback(_log, element, GetActivationMethodFunction);
        var region = _regionInteraction.Add(element, overlaysRegion.Area.ToWpfRectangle(), feedback);

        if (region is null)
        {
            _log.WarnCallerData(ClassId, $"Failed to register Overlays region! [Element = {element}, Area = {overlaysRegion.Area}]");
            // Returning here skips the dwell, trigger and callback setup, because there is no
            // region to configure.
            return;
        }
        else
        {
            _log.TraceCallerData(ClassId, $"Registered Overlays region! [Element = {element}, Area = {overlaysRegion.Area}]");
        }

        region.ContinuousActivationEnabled = overlaysRegion.RegionConfig.ContinuousActivation;

        // DwellTime is nullable, so a null or non-positive value fails this test and leaves the
        // default dwell time of the region untouched.
        if (overlaysRegion.RegionConfig.DwellTime > 0)
        {
            region.DwellTime = overlaysRegion.RegionConfig.DwellTime.Value;
        }

        var triggerType = overlaysRegion.RegionConfig.TriggerType;
        // This block runs after the dwell and continuous settings, so it overrides them for these
        // two trigger types.
        if (triggerType is TriggerType.DirectlyAtRegion or TriggerType.Switch)
        {
            region.ActivationMethod = ActivationMethod.Immediately;
            // A dwell time of int.MaxValue keeps dwelling from ever completing, so activation
            // comes only through the immediate path.
            region.DwellTime = int.MaxValue;
            region.ContinuousActivationEnabled = false;
        }

        // Event handlers
        //-----------------------------------------------------------------------------------------

        _regionInteraction.AddFocusChangedCallback(element, (_, callback) =>
        {
            try
            {
                // A single callback serves both directions: HasGaze true runs focusAction, and
                // false runs unfocusAction.
                if (callback.HasGaze)
                {
                    focusAction?.Invoke();
                }
                else
                {
                    unfocusAction?.Invoke();
                }
            }
            catch (Exception ex)
            {
                // Exceptions from the caller's actions are logged here so they do not escape into
                // the region interaction callback.
                _log.ErrorCallerData(ClassId, "Failed to execute Overlays region (un)focus action!", ex);
            }
        });

        //-----------------------------------------------------------------------------------------

        _regionInteraction.AddActivationCallback(element, (_, _) =>
        {
            try
            {
                // Invoke feedback with dispatcher so that it completes before moving to activationAction invocation.
                DispatcherUtils.Dispatch(() =>
                {
                    FeedbackProperties.InvokeRaiseActivatedEvent(element);
                }, DispatcherPriority.Send);
            }
            catch (Exception ex)
            {
                // The feedback and the action have separate try blocks, so a failure in the
                // feedback still lets activationAction run.
                _log.ErrorCallerData(ClassId, "Failed to trigger Overlays region activation!", ex);
            }

            try
            {
                activationAction?.Invoke();
            }
            catch (Exception ex)
            {
                _log.ErrorCallerData(ClassId, "Failed to execute Overlays region activation action!", ex);
            }
        });
    }

    //---------------------------------------------------------------------------------------------

    ///<summary>Gets region specific activation method.</summary>
    ///<param name="element">The element.</param>
    private ActivationMethod GetActivationMethodFunction(FrameworkElement element)
    {
        // The default is computed outside the try block, so an exception while reading the setting
        // is not caught here.
        var defaultActivationMethod = _settingsProvider.ActivationMethod.AsRegionInteractionActivationMethod();

        try
        {
            if (element is null) return defaultActivationMethod;

            var region = _regionInteraction.GetRegion(element);

            // For example, a region with Immediately returns Immediately. A missing region, a null
            // method or Default all fall through to the setting.
            if (region?.ActivationMethod is not (null or ActivationMethod.Default))
            {
                return region.ActivationMethod;
            }
        }
        catch (Exception ex)
        {
            _log.ErrorCallerData(ClassId, $"Failed to get activation method for element: {element?.Name}", ex);
        }

        // Also reached after a logged exception, so callers always get the setting value in that
        // case.
        return defaultActivationMethod;
    }
}
