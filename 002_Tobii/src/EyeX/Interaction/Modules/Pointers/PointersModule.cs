/*
 * Hosts three pointer features and gives each one to the feature toggler together with its own
 * setting under settings.Pointers, while the module's own run and halt do no work. The constructor
 * first sets the multi-monitor warp behavior as the look-to-move feature's Suspendable, then
 * registers all three features. The module also hands out the input acquisition profile held by
 * the injected wrapper, which is how it fulfils IAcquireInput.
 */
using System.Linq.Expressions;
using System.Reactive.Disposables;
using System.Reactive.Linq;
using System.Reactive.Subjects;
using System.Threading.Tasks;
using Tobii.EyeX.Interaction.Modules.Pointers.Behaviors;
using Tobii.EyeX.Interaction.Foundation;
using Tobii.EyeX.Interaction.Foundation.Device;
using Tobii.EyeX.Interaction.Foundation.FeatureToggling;
using Tobii.EyeX.Interaction.Foundation.Input;
using Tobii.EyeX.Interaction.Settings.Configuration;
using Tobii.Experience.Logging.Abstractions.Statistics;
using Tobii.Tech.NETCommon.Input;

namespace Tobii.EyeX.Interaction.Modules.Pointers
{
    public class PointersModule : RunnableBase, IAcquireInput
    {
        private readonly IUserSettings _userSettings;
        private readonly SingleMonitorWarpBehavior _singleMonitorWarpBehavior;
        private readonly MultiMonitorWarpBehavior _multiMonitorWarpBehavior;
        private readonly IFeatureToggler _featureToggler;
        private readonly IStatisticsRecorder _statisticsRecorder;
        private readonly IInputAcquisitionProfileWrapper _acquisitionProfileWrapper;
        private readonly WindowsLookToMoveFeature _windowsLookToMoveFeature;

        protected override string FeatureName => "Pointers";
        
        public PointersModule(IUserSettings userSettings, IInputAcquisitionProfileWrapper acquisitionProfileWrapper,
            IFeatureToggler featureToggler,
            IStatisticsRecorder statisticsRecorder,
            SingleMonitorWarpBehavior singleMonitorWarpBehavior,
            MultiMonitorWarpBehavior multiMonitorWarpBehavior, WindowsLookToMoveFeature windowsLookToMoveFeature)
            : base(null)
        {
            _userSettings = userSettings;
            _featureToggler = featureToggler;
            _statisticsRecorder = statisticsRecorder;
            _acquisitionProfileWrapper = acquisitionProfileWrapper;
            _singleMonitorWarpBehavior = singleMonitorWarpBehavior;
            _multiMonitorWarpBehavior = multiMonitorWarpBehavior;
            _windowsLookToMoveFeature = windowsLookToMoveFeature;

            // This link is set before RegisterFeatures, so it already exists when the features are
            // handed to the toggler.
            _windowsLookToMoveFeature.Suspendable = _multiMonitorWarpBehavior;

            RegisterFeatures();
        }

        /// <summary>
        /// Each call pairs a runnable with a selector that picks the setting governing it from the
        /// settings object.
        /// </summary>
        private void RegisterFeatures()
        {
            _featureToggler.RegisterRunnable(
                _singleMonitorWarpBehavior,
                settings => settings.Pointers.SingleMonitorMouseWarp); 

            _featureToggler.RegisterRunnable(_multiMonitorWarpBehavior,
                settings => settings.Pointers.MultiMonitorMouseWarp);

            _featureToggler.RegisterRunnable(_windowsLookToMoveFeature,
                settings => settings.Pointers.WindowsLookToMove);
        }

        /// <summary>
        /// Running the module starts nothing itself; the features are controlled only through the
        /// toggler registrations.
        /// </summary>
        protected override Task OnRun()
        {
            return Task.CompletedTask;
        }

        /// <summary>
        /// Halting likewise does nothing, and it does not unregister the features from the toggler.
        /// </summary>
        protected override Task OnHalt()
        {
            return Task.CompletedTask;
        }

        /// <summary>
        /// Reads the wrapper's property on every call; the module keeps no profile of its own.
        /// </summary>
        public IInputAcquisitionProfile GetAcquisitionProfile()
        {
            return _acquisitionProfileWrapper.InputAcquisitionProfile;
        }
    }
}
