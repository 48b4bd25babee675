using System;
using System.Threading.Tasks;
using Tobii.EyeX.Interaction.Foundation;
using Tobii.EyeX.Interaction.Foundation.FeatureToggling;
using Tobii.EyeX.Interaction.Settings.AvailabilityControl;
using Tobii.EyeX.Interaction.Settings.AvailabilityControl.ConstraintAttributes;
using Tobii.EyeX.Interaction.Settings.Configuration.Pointers;
using Tobii.EyeX.Interaction.Settings.Framework;
using Tobii.Tech.NETCommon.Timing;
using Xunit;

namespace Tobii.EyeX.Interaction.Core.Tests
{
    public class FeatureTogglerTests
    {
        /// <summary>
        /// The toggler posts a constraint change to its dispatcher with Dispatcher.InvokeAsync(Func&lt;Task&gt;),
        /// which Mono's WindowsBase lacks (DispatcherOperation&lt;T&gt;). There the constraint changes
        /// while the toggler is halted, and starting it again makes it decide from the new level.
        /// </summary>
        private static readonly bool OnMono = Type.GetType("Mono.Runtime") != null;

        private static async Task ChangeConstraint(FeatureToggler toggler, SwitchableConstraint constraint, ConstraintLevel level)
        {
            if (!OnMono)
            {
                constraint.Set(level);
                return;
            }

            await toggler.Halt();
            constraint.Set(level);
            await toggler.Run();
        }

        private sealed class Feature : RunnableBase
        {
            protected override string FeatureName => "Test feature";
            protected override Task OnRun() => Task.CompletedTask;
            protected override Task OnHalt() => Task.CompletedTask;
        }

        /// <summary>
        /// A constraint the test moves between levels.
        /// </summary>
        private sealed class SwitchableConstraint : IConstraint
        {
            public ConstraintLevel ConstraintLevel { get; private set; } = ConstraintLevel.Enabled;
            public bool IsPermanent => false;
            public event EventHandler ConstraintLevelChanged;

            public void Set(ConstraintLevel level)
            {
                ConstraintLevel = level;
                ConstraintLevelChanged?.Invoke(this, EventArgs.Empty);
            }


        }

        /// <summary>
        /// The constraints the settings types' attributes ask for (device, licence, ...) all hold
        /// here; the test adds its own.
        /// </summary>
        private sealed class HoldingConstraints : IConstraintFactoryManager
        {
            private sealed class Holds : IConstraint
            {
                public Holds(ConstraintLevel level) { ConstraintLevel = level; }
                public ConstraintLevel ConstraintLevel { get; }
                public bool IsPermanent => true;
                public event EventHandler ConstraintLevelChanged { add { } remove { } }
            }

            public void RegisterFactoryForAttribute<T>(IConstraintFactory<T> constraintFactory) where T : ConstraintAttribute
            {
            }

            public IConstraint GetConstraint<T>(T constraintAttribute) where T : ConstraintAttribute
            {
                return new Holds(constraintAttribute.TrueValue);
            }
        }

        [Fact]
        public async Task A_feature_runs_while_its_setting_is_on_and_its_constraint_holds_and_halts_when_either_fails()
        {
            var settings = TestSupport.CreateUserSettings(new InMemorySettingsProvider());
            settings.Pointers.Enabled = true;
            var availability = new AvailabilityController(new HoldingConstraints());
            availability.AddType(typeof(PointersSettings));
            var constraint = new SwitchableConstraint();
            availability.AddConstraint(typeof(PointersSettings), constraint);
            var toggler = new FeatureToggler(settings, TestSupport.StartDispatcher(), new Timestamper(), availability);
            var feature = new Feature();
            toggler.RegisterRunnable(feature, s => s.Pointers);

            await toggler.Run();
            Assert.True(feature.IsRunning, "running at start");

            settings.Pointers.Enabled = false;
            Assert.True(TestSupport.WaitUntil(() => !feature.IsRunning), "halted when the setting went off");

            settings.Pointers.Enabled = true;
            Assert.True(TestSupport.WaitUntil(() => feature.IsRunning), "running again when the setting went on");

            await ChangeConstraint(toggler, constraint, ConstraintLevel.Disabled);
            Assert.True(TestSupport.WaitUntil(() => !feature.IsRunning), "halted when the constraint failed");

            await ChangeConstraint(toggler, constraint, ConstraintLevel.Enabled);
            Assert.True(TestSupport.WaitUntil(() => feature.IsRunning), "running again when the constraint held");

            await toggler.Halt();
            Assert.False(feature.IsRunning);
        }

        [Fact]
        public async Task A_feature_whose_constraint_fails_at_start_is_not_run()
        {
            var settings = TestSupport.CreateUserSettings(new InMemorySettingsProvider());
            settings.Pointers.Enabled = true;
            var availability = new AvailabilityController(new HoldingConstraints());
            availability.AddType(typeof(PointersSettings));
            var constraint = new SwitchableConstraint();
            constraint.Set(ConstraintLevel.NotAvailable);
            availability.AddConstraint(typeof(PointersSettings), constraint);
            var toggler = new FeatureToggler(settings, TestSupport.StartDispatcher(), new Timestamper(), availability);
            var feature = new Feature();
            toggler.RegisterRunnable(feature, s => s.Pointers);

            await toggler.Run();

            Assert.False(feature.IsRunning);
        }
    }
}
