/*
 * Acts as the container for the pointers feature. It holds the single-monitor warp, multi-monitor
 * warp and look-to-move behaviors and registers each with the feature toggler against its own user
 * setting. It also reports the input acquisition profile. Its own run and halt hooks are empty, so
 * the behavior lives in the three registered runnables, whose running state is left to the
 * toggler.
 */
using Tobii.JalmeTro.Interaction.Core;
using Tobii.JalmeTro.Interaction.Core.FeatureToggling;
using Tobii.JalmeTro.Interaction.Core.Input;
using Tobii.JalmeTro.Interaction.Modules.Pointers.Behaviors;
using Tobii.Tech.NETCommon.Input;
using Tobii.Tech.NETCommon.Logging.Statistics;
using Tobii.JalmeTro.Interaction.Settings.Configuration;

namespace Tobii.JalmeTro.Interaction.Modules.Pointers
{
    /// <summary>
    /// This feature warps the mouse cursor to where the user is currently looking.
    /// </summary>
    public class PointersModule : RunnableBase, IAcquireInput, IKnowIfRunning
    {
        private readonly IUserSettings _userSettings;
        private readonly SingleMonitorWarpBehavior _singleMonitorWarpBehavior;
        private readonly MultiMonitorWarpBehavior _multiMonitorWarpBehavior;
        private readonly IFeatureToggler _featureToggler;

        private readonly IStatisticsRecorder _statisticsRecorder;
        private readonly IInputAcquisitionProfileWrapper _acquisitionProfileWrapper;
        private readonly WindowsLookToMoveFeature _windowsLookToMoveFeature;

        /// <exclude />
        protected override string FeatureName
        {
            get { return "Pointers"; }
        }

        /// <exclude />
        public PointersModule(IUserSettings userSettings,
            IInputAcquisitionProfileWrapper acquisitionProfileWrapper,
            IFeatureToggler featureToggler,
            IStatisticsRecorder statisticsRecorder,
            SingleMonitorWarpBehavior singleMonitorWarpBehavior,
            MultiMonitorWarpBehavior multiMonitorWarpBehavior,
            WindowsLookToMoveFeature windowsLookToMoveFeature) : base(null)
        {
            _userSettings = userSettings;
            _featureToggler = featureToggler;
            _statisticsRecorder = statisticsRecorder;
            _acquisitionProfileWrapper = acquisitionProfileWrapper;
            _singleMonitorWarpBehavior = singleMonitorWarpBehavior;
            _multiMonitorWarpBehavior = multiMonitorWarpBehavior;
            _windowsLookToMoveFeature = windowsLookToMoveFeature;
            // Assigned before RegisterFeatures, so the look-to-move feature already holds the
            // multi-monitor behavior as its Suspendable when it is handed to the toggler.
            _windowsLookToMoveFeature.Suspendable = _multiMonitorWarpBehavior;
            RegisterFeatures();
        }

        private void RegisterFeatures()
        {
            // Each lambda selects the settings flag that governs that runnable.
            _featureToggler.RegisterRunnable(_singleMonitorWarpBehavior, settings => settings.Pointers.SingleMonitorMouseWarp);
            _featureToggler.RegisterRunnable(_multiMonitorWarpBehavior, settings => settings.Pointers.MultiMonitorMouseWarp);
            _featureToggler.RegisterRunnable(_windowsLookToMoveFeature, settings => settings.Pointers.WindowsLookToMove);
        }

        /// <exclude />
        protected override void OnRun()
        {

        }

        /// <exclude />
        protected override void OnHalt()
        {
        }

        /// <exclude />
        public IInputAcquisitionProfile GetAcquisitionProfile()
        {
            // Delegates to the wrapper, so each call returns whatever profile the wrapper
            // currently holds.
            return _acquisitionProfileWrapper.InputAcquisitionProfile;
        }
    }
}
