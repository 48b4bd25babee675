using System;
using Tobii.EyeX.Interaction.Settings.AvailabilityControl;
using Tobii.EyeX.Interaction.Settings.AvailabilityControl.ConstraintAttributes;
using Tobii.EyeX.Interaction.Settings.Configuration.Pointers;
using Xunit;

namespace Tobii.EyeX.Interaction.Settings.Tests
{
    public class AvailabilityControllerTests
    {
        /// <summary>
        /// Plays the device-status constraint of the interaction core: TrueValue while the device
        /// tracks; every other attribute's condition holds.
        /// </summary>
        private sealed class DeviceConstraints : IConstraintFactoryManager
        {
            public event EventHandler TrackingChanged;
            public bool Tracking { get; private set; }

            public void SetTracking(bool tracking)
            {
                Tracking = tracking;
                TrackingChanged?.Invoke(this, EventArgs.Empty);
            }

            public void RegisterFactoryForAttribute<T>(IConstraintFactory<T> constraintFactory) where T : ConstraintAttribute
            {
            }

            public IConstraint GetConstraint<T>(T constraintAttribute) where T : ConstraintAttribute
            {
                var device = constraintAttribute as TrackingDeviceStatusConstraintAttribute;
                return device == null ? new Constraint(() => constraintAttribute.TrueValue, null) : new Constraint(() => Tracking ? device.TrueValue : device.FalseValue, this);
            }
        }

        private sealed class Constraint : IConstraint
        {
            private readonly Func<ConstraintLevel> _level;

            public Constraint(Func<ConstraintLevel> level, DeviceConstraints device)
            {
                _level = level;
                if (device != null)
                {
                    device.TrackingChanged += (s, e) => ConstraintLevelChanged?.Invoke(this, EventArgs.Empty);
                }
            }

            public ConstraintLevel ConstraintLevel => _level();
            public bool IsPermanent => false;
            public event EventHandler ConstraintLevelChanged;
        }

        [Fact]
        public void FeatureIsDisabledWhileTheDeviceDoesNotTrackAndEnabledWhenItDoes()
        {
            var device = new DeviceConstraints();
            var controller = new AvailabilityController(device);
            controller.AddType(typeof(PointersSettings));
            controller.AddType(typeof(SingleMonitorMouseWarpSettings), typeof(PointersSettings));
            var isEnabled = controller.CreateIsEnabledFunc<SingleMonitorMouseWarpSettings>();

            Assert.False(isEnabled());
            Assert.True(controller.CreateIsVisibleFunc<SingleMonitorMouseWarpSettings>()());

            ConstraintChangedEventArgs changed = null;
            controller.Subscribe(typeof(SingleMonitorMouseWarpSettings), args => changed = args);
            device.SetTracking(true);

            Assert.True(isEnabled());
            Assert.Equal(ConstraintLevel.Enabled, changed.NewConstraintLevel);
            Assert.Equal(ConstraintLevel.Enabled, controller.ConstraintLevelFor<PointersSettings>());
        }
    }
}
