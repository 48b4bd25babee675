/*
 * Runs or halts registered features according to user settings and availability constraints. A
 * feature registered with a settings selector gets an enabled check: its part's Enabled flag and
 * those of its parent modules, an optional modifying expression, and the absence of a full
 * constraint. Those features are evaluated when the toggler runs, and again through the dispatcher
 * whenever settings update or a constraint changes for their settings type. Features registered
 * with a notifiable state follow that state's EnabledChanged event instead, and OnHalt does not
 * halt them. OnRun subscribes to both event sources; OnHalt unsubscribes and halts the
 * settings-driven features.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Linq.Expressions;
using System.Windows.Threading;
using Tobii.EyeX.Interaction.Core.Extensions;
using Tobii.EyeX.Interaction.Settings.AvailabilityControl;
using Tobii.EyeX.Interaction.Settings.Configuration;
using Tobii.EyeX.Interaction.Settings.Framework;
using Tobii.EyeX.Interaction.Settings.Structure;
using Tobii.Tech.NETCommon.Logging;
using Tobii.Tech.NETCommon.Timing;

namespace Tobii.EyeX.Interaction.Core.FeatureToggling
{
    public class FeatureToggler : RunnableBase, IFeatureToggler
    {
        /// <summary>
        /// Settings and constraint events are handled by posting UpdateAllFeatures or
        /// UpdateFeatureState to this dispatcher asynchronously rather than on the raising thread.
        /// </summary>
        private readonly Dispatcher _dispatcher;
        private readonly ITimestamper _timestamper;
        private readonly IAvailabilityController _availabilityController;
        private readonly IUserSettings _userSettings;
        private readonly SettingsStructure _settingsStructure;
        private readonly ISet<INotifiableRunnableState> _notifiableRunnableStates = new HashSet<INotifiableRunnableState>();
        /// <summary>
        /// Settings-driven features, walked in registration order by UpdateAllFeatures and OnHalt.
        /// </summary>
        private readonly IList<TogglableFeatureWithAvailability> _runnables = new List<TogglableFeatureWithAvailability>();

        public FeatureToggler(IUserSettings userSettings, Dispatcher dispatcher, ITimestamper timestamper,
            IAvailabilityController availabilityController) : base(null)
        {
            _userSettings = userSettings;
            _dispatcher = dispatcher;
            _timestamper = timestamper;
            _availabilityController = availabilityController;
            _settingsStructure = _userSettings.Structure;
        }

        protected override string FeatureName => "Feature toggler";

        /// <summary>
        /// Resolves the settings part once, at registration, and keys the feature to that part's
        /// runtime type for constraint lookups. A feature registered while the toggler runs is not
        /// evaluated until the next settings update, constraint change or run.
        /// </summary>
        public void RegisterRunnable(RunnableBase runnable, Func<IUserSettings, ISettingsPart> setting,
                                     Expression<IsEnabledModifyingDelegate> isEnabledModifyingExpression = null)
        {
            var settingsPart = setting(_userSettings);
            var isEnabledFunc = CreateIsEnabledFunc(settingsPart, isEnabledModifyingExpression);
            _runnables.Add(new TogglableFeatureWithAvailability(runnable, isEnabledFunc, settingsPart.GetType()));
        }

        public void RegisterRunnable(RunnableBase runnable, INotifiableRunnableState runnableState)
        {
            // This handler runs synchronously on whatever thread changes the state, not through
            // the dispatcher, and is never unsubscribed.
            runnableState.EnabledChanged += (sender, args) =>
                                            {
                                                if (runnableState.Enabled)
                                                    runnable.Run();
                                                else
                                                    runnable.Halt();
                                            };

            _notifiableRunnableStates.Add(runnableState);

            // Starts the runnable at once if the state is already enabled, since the handler above
            // reacts only to later changes.
            if (runnableState.Enabled)
                runnable.Run();
        }

        protected override void OnRun()
        {
            // Subscriptions come first, so any settings update or constraint change raised during
            // the initial evaluation still schedules a re-evaluation.
            _userSettings.SettingsUpdated += OnSettingsUpdated;
            _availabilityController.ConstraintChanged += AvailabilityControllerOnConstraintChanged;

            var now = _timestamper.GetTimestampMs();
            UpdateAllFeatures();
            this.LogInfo($"Took {_timestamper.DeltaTime(now)} ms to start all features");
        }

        protected override void OnHalt()
        {
            _userSettings.SettingsUpdated -= OnSettingsUpdated;
            _availabilityController.ConstraintChanged -= AvailabilityControllerOnConstraintChanged;

            var now = _timestamper.GetTimestampMs();
            foreach (var togglableFeature in _runnables)
                togglableFeature.Feature.Halt();
            this.LogInfo($"Took {_timestamper.DeltaTime(now)} ms to stop all features");
        }

        private void OnSettingsUpdated(object sender, SettingsUpdatedEventArgs e)
        {
            // Re-evaluates every settings-driven feature, not only those whose part changed;
            // InvokeAsync queues the work without waiting for it.
            _dispatcher.InvokeAsync(UpdateAllFeatures);
        }

        private void UpdateAllFeatures()
        {
            foreach (var togglableFeatureWithAvailability in _runnables)
                UpdateFeatureState(togglableFeatureWithAvailability);
        }

        private Func<bool> CreateIsEnabledFunc(ISettingsPart settingsPart,
            Expression<IsEnabledModifyingDelegate> isEnabledModifyingExpression)
        {
            // Compiled once at registration; the returned closure reuses it on every evaluation.
            var isEnabledModifyingExpressionCompiled = isEnabledModifyingExpression?.Compile();
            return () =>
                   {
                       try
                       {
                           var isEnabled = GetIsEnabledRecursively(settingsPart);
                           if (isEnabledModifyingExpressionCompiled != null)
                               isEnabled = isEnabledModifyingExpressionCompiled(_userSettings, isEnabled);

                           var canRun = true;
                           // A null constraint level means no constraint and leaves canRun true;
                           // only a level carrying the Full flag blocks the feature.
                           var constraintLevel = _availabilityController.GetConstraintLevel(settingsPart.GetType());
                           if (constraintLevel != null)
                               canRun = !constraintLevel.Value.HasFlag(ConstraintLevel.Full);

                           return isEnabled && canRun;
                       }
                       catch (Exception)
                       {
                           // Any exception during evaluation, from the settings lookup, the
                           // modifying expression or the constraint query, is logged and the
                           // feature is treated as disabled.
                           this.LogError($"Parsing from setting crashed but investigate why {settingsPart.GetType()}");
                       }

                       return false;
                   };
        }

        /// <summary>
        /// A part counts as enabled only if it and every ancestor module found in the settings
        /// structure are enabled; the &amp;&amp; short-circuits, so the walk stops at the first
        /// disabled level.
        /// </summary>
        private bool GetIsEnabledRecursively(ISettingsPart settingsPart)
        {
            var parentModule = _settingsStructure.GetParentModuleNode(settingsPart.GetType());
            return parentModule != null
                ? settingsPart.Enabled && GetIsEnabledRecursively(parentModule.Instance)
                : settingsPart.Enabled;
        }

        /// <summary>
        /// Run or Halt is called on every evaluation regardless of the feature's current state.
        /// </summary>
        private void UpdateFeatureState(TogglableFeatureWithAvailability togglableFeatureWithAvailability)
        {
            if (togglableFeatureWithAvailability.IsFeatureEnabledFunc())
                togglableFeatureWithAvailability.Feature.Run();
            else
                togglableFeatureWithAvailability.Feature.Halt();
        }

        private void AvailabilityControllerOnConstraintChanged(object sender,
            ConstraintChangedEventArgs constraintChangedEventArgs)
        {
            // Only features whose settings part type equals the changed type are updated, each in
            // its own dispatcher call; ToList takes the matches before any call is queued.
            foreach (var feature in _runnables.Where(t => t.AvailabilityType == constraintChangedEventArgs.Type)
                                             .ToList())
                _dispatcher.InvokeAsync(() => UpdateFeatureState(feature));
        }
    }
}
