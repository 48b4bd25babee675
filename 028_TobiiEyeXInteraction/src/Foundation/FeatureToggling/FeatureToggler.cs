/*
 * Starts and stops registered runnables according to user settings and availability constraints. A
 * runnable registered with a settings part is enabled only when that part and every parent module
 * are enabled, an optional expression agrees, and its availability level is not Unavailable. These
 * runnables are re-evaluated in order on start and on every settings update; a constraint change
 * re-evaluates only those with the matching type, on the dispatcher. Runnables registered with a
 * notifiable state follow that state's event instead, and OnHalt does not halt them.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Linq.Expressions;
using System.Threading.Tasks;
using System.Windows.Threading;
using Microsoft.VisualStudio.Threading;
using Tobii.EyeX.Interaction.Core.FeatureToggling;
using Tobii.EyeX.Interaction.Foundation.Extensions;
using Tobii.EyeX.Interaction.Settings.AvailabilityControl;
using Tobii.EyeX.Interaction.Settings.Configuration;
using Tobii.EyeX.Interaction.Settings.Framework;
using Tobii.EyeX.Interaction.Settings.Structure;
using Tobii.Experience.Logging.Abstractions;
using Tobii.Tech.NETCommon.Timing;

namespace Tobii.EyeX.Interaction.Foundation.FeatureToggling
{
    public class FeatureToggler : RunnableBase, IFeatureToggler
    {
        private readonly Dispatcher _dispatcher;
        private readonly ITimestamper _timestamper;
        private readonly IAvailabilityController _availabilityController;
        private readonly IUserSettings _userSettings;
        private readonly SettingsStructure _settingsStructure;

        /// <summary>
        /// Only added to, which keeps each registered state referenced by the toggler.
        /// </summary>
        private readonly ISet<INotifiableRunnableState> _notifiableRunnableStates = new HashSet<INotifiableRunnableState>();
        private readonly IList<TogglableFeatureWithAvailability> _runnables = new List<TogglableFeatureWithAvailability>();

        protected override string FeatureName => "Feature toggler";

        public FeatureToggler(IUserSettings userSettings, Dispatcher dispatcher, ITimestamper timestamper, IAvailabilityController availabilityController)
            : base(null)
        {
            _userSettings = userSettings;
            _dispatcher = dispatcher;
            _timestamper = timestamper;
            _availabilityController = availabilityController;
            // The structure is read once here and used by GetIsEnabledRecursively for
            // parent-module lookups.
            _settingsStructure = _userSettings.Structure;
        }

        /// <summary>
        /// The selector runs once, so the enabled check is bound to that settings part instance,
        /// and its runtime type becomes the key for availability changes. Registration does not
        /// start the runnable; the next run or settings update does.
        /// </summary>
        public void RegisterRunnable(
            RunnableBase runnable,
            Func<IUserSettings, ISettingsPart> setting,
            Expression<IsEnabledModifyingDelegate> isEnabledModifyingExpression = null)
        {
            var settingValue = setting(_userSettings);
            var isEnabledFunc = CreateIsEnabledFunc(settingValue, isEnabledModifyingExpression);
            _runnables.Add(new TogglableFeatureWithAvailability(runnable, isEnabledFunc, settingValue.GetType()));
        }

        public async Task RegisterRunnable(RunnableBase runnable, INotifiableRunnableState runnableState)
        {
            // Subscribes before the initial check, so later toggles run or halt the runnable. An
            // already-enabled state starts it at once, whether or not the toggler itself is
            // running.
            runnableState.EnabledChanged +=
                async (sender, args) =>
                {
                    if (runnableState.Enabled)
                    {
                        await runnable.Run();
                    }
                    else
                    {
                        await runnable.Halt();
                    }
                };
            _notifiableRunnableStates.Add(runnableState);
            if (runnableState.Enabled)
            {
                await runnable.Run();
            }
        }

        protected override async Task OnRun()
        {
            // Events are attached first; features are then started or halted one by one and the
            // total time is logged.
            _userSettings.SettingsUpdated += OnSettingsUpdated;
            _availabilityController.ConstraintChanged += AvailabilityControllerOnConstraintChanged;
            var start = _timestamper.GetTimestampMs();
            await UpdateAllFeatures();
            this.LogInfo($"Took {_timestamper.DeltaTime(start)} ms to start all features");
        }

        protected override async Task OnHalt()
        {
            _userSettings.SettingsUpdated -= OnSettingsUpdated;
            _availabilityController.ConstraintChanged -= AvailabilityControllerOnConstraintChanged;
            var start = _timestamper.GetTimestampMs();
            // Halts every settings-bound feature concurrently, regardless of its enabled state.
            await Task.WhenAll(_runnables.Select(r => r.Feature.Halt()));
            this.LogInfo($"Took {_timestamper.DeltaTime(start)} ms to stop all features");
        }

        private async Task OnSettingsUpdated(object sender, SettingsUpdatedEventArgs e)
        {
            await UpdateAllFeatures();
        }

        /// <summary>
        /// Each feature finishes starting or stopping before the next one is evaluated.
        /// </summary>
        private async Task UpdateAllFeatures()
        {
            foreach (var feature in _runnables)
            {
                await UpdateFeatureState(feature);
            }
        }

        private Func<bool> CreateIsEnabledFunc(
            ISettingsPart settingsPart, 
            Expression<IsEnabledModifyingDelegate> isEnabledModifyingExpression)
        {
            // Compiled once at registration instead of on every check.
            var isEnabledModifyingExpressionCompiled = isEnabledModifyingExpression?.Compile();
            return () =>
            {
                try
                {
                    var isEnabled = GetIsEnabledRecursively(settingsPart);
                    if (isEnabledModifyingExpressionCompiled != null)
                        isEnabled = isEnabledModifyingExpressionCompiled(_userSettings, isEnabled);
                    var hasAvailability = true;
                    // No constraint entry for the type means available; any level carrying the
                    // Unavailable flag disables the feature.
                    var availabilityControl = _availabilityController.GetConstraintLevel(settingsPart.GetType());
                    if (availabilityControl.HasValue)
                        hasAvailability = !availabilityControl.Value.HasFlag(ConstraintLevel.Unavailable);
                    return isEnabled && hasAvailability;
                }
                catch (Exception)
                {
                    // An exception during evaluation is logged and the feature is treated as
                    // disabled.
                    this.LogError($"Parsing from setting crashed but investigate why {settingsPart.GetType()}");
                }
                return false;
            };
        }

        /// <summary>
        /// Walks up the parent modules: for example, an enabled part under a disabled module
        /// reports false.
        /// </summary>
        private bool GetIsEnabledRecursively(ISettingsPart settingsPart)
        {
            var moduleNode = _settingsStructure.GetParentModuleNode(settingsPart.GetType());
            return moduleNode == null 
                ? settingsPart.Enabled 
                : settingsPart.Enabled && GetIsEnabledRecursively(moduleNode.Instance);
        }

        private async Task UpdateFeatureState(TogglableFeatureWithAvailability togglableFeatureWithAvailability)
        {
            if (togglableFeatureWithAvailability.IsFeatureEnabledFunc())
            {
                await togglableFeatureWithAvailability.Feature.Run();
            }
            else
            {
                await togglableFeatureWithAvailability.Feature.Halt();            
            }
        }

        private void AvailabilityControllerOnConstraintChanged(
            object sender, 
            ConstraintChangedEventArgs constraintChangedEventArgs)
        {
            // Matches on the exact runtime type of the registered settings part; ToList snapshots
            // the matches before queuing.
            var featuresOfType = _runnables.Where(t => t.AvailabilityType == constraintChangedEventArgs.Type).ToList();
            foreach (var feature in featuresOfType)
            {
                // Updates are queued on the dispatcher and not awaited, so this handler returns
                // before any feature changes state.
                _dispatcher.InvokeAsync(async () =>
                {
                    await UpdateFeatureState(feature);
                });
            }
        }
    }
}
