/*
 * Wires the precision touchpad features into the application's feature toggler so that each
 * feature runs only when the settings allow it. The constructor stores the injected features. It
 * also hands the multi-monitor warp behavior to the eye-touch warp feature as its Suspendable.
 * RegisterFeaturesIn then registers the communication feature and four gesture features, each with
 * a settings selector and a rule for whether it may run.
 */
namespace Tobii.EyeX.Interaction.Modules.PrecisionTouchpad
{
    using Core;

    using Features;

    using Tobii.EyeX.Interaction.Core.FeatureToggling;

    public class PrecisionTouchpadModule : IModule
    {
        private readonly IPtpCommunicationFeature _communicationFeature;
        private readonly PtpScrollFeature _scroll;
        private readonly PtpWarpFeature _warp;
        private readonly TaskSwitchingFeature _taskSwitching;
        private readonly PtpEyeTouchWarpFeature _eyeTouchWarp;

        public PrecisionTouchpadModule(IPtpCommunicationFeature communicationFeature,
            PtpScrollFeature scroll,
            PtpWarpFeature warp,
            TaskSwitchingFeature taskSwitching,
            PtpEyeTouchWarpFeature eyeTouchWarp, 
            Tobii.EyeX.Interaction.Modules.Pointers.Behaviors.MultiMonitorWarpBehavior multiMonitorWarpBehavior)
        {
            _communicationFeature = communicationFeature;
            _scroll = scroll;
            _warp = warp;
            _taskSwitching = taskSwitching;
            _eyeTouchWarp = eyeTouchWarp;
            // The eye-touch warp feature gets the multi-monitor warp behavior as the object it can
            // suspend.
            _eyeTouchWarp.Suspendable = multiMonitorWarpBehavior;
        }

        public void RegisterFeaturesIn(IFeatureToggler featureToggler)
        {
            // The injected interface is cast to the concrete PtpCommunicationFeature, so any other
            // implementation makes this cast throw. The feature runs only if its own flag is on
            // and at least one of the four gesture features is enabled. For example, with the
            // touchpad enabled but scroll, warp, task switching and eye-touch warp all off, it
            // does not run.
            featureToggler.RegisterRunnable(
                (PtpCommunicationFeature)_communicationFeature,
                s => s.PrecisionTouchpad,
                (s, enabled) => enabled
                                && (s.PrecisionTouchpad.Scroll.Enabled || s.PrecisionTouchpad.Warp.Enabled
                                || s.PrecisionTouchpad.TaskSwitching.Enabled 
                                || s.PrecisionTouchpad.EyeTouchWarp.Enabled));
            // Each gesture feature runs only if its own flag is on and the parent
            // PrecisionTouchpad setting is enabled as well.
            featureToggler.RegisterRunnable(
                _scroll,
                s => s.PrecisionTouchpad.Scroll,
                (s, enabled) => enabled && s.PrecisionTouchpad.Enabled);
            featureToggler.RegisterRunnable(
                _warp,
                s => s.PrecisionTouchpad.Warp,
                (s, enabled) => enabled && s.PrecisionTouchpad.Enabled);
            featureToggler.RegisterRunnable(
                _taskSwitching,
                s => s.PrecisionTouchpad.TaskSwitching,
                (s, enabled) => enabled && s.PrecisionTouchpad.Enabled);
            featureToggler.RegisterRunnable(
                _eyeTouchWarp,
                s => s.PrecisionTouchpad.EyeTouchWarp,
                (s, enabled) => enabled && s.PrecisionTouchpad.Enabled);
        }
    }
}
