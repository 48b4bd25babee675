/*
 * Builds a PrecisionTouchpadConstraint for each attribute it receives, and hands every constraint
 * the same device name service and device watcher that were injected into the factory.
 */
using Tobii.EyeX.Interaction.Core.Devices;
using Tobii.EyeX.Interaction.PtpDriverClient;
using Tobii.EyeX.Interaction.Settings.AvailabilityControl;
using Tobii.EyeX.Interaction.Settings.AvailabilityControl.ConstraintAttributes;

namespace Tobii.EyeX.Interaction.Modules.PrecisionTouchpad.Configuration
{
    public class PrecisionTouchpadConstraintFactory : IConstraintFactory<PrecisionTouchpadConstraintAttribute>
    {
        private readonly IPtpDeviceNameService _deviceNameService;
        private readonly IDeviceWatcher _deviceWatcher;

        public PrecisionTouchpadConstraintFactory(IPtpDeviceNameService deviceNameService, IDeviceWatcher deviceWatcher)
        {
            _deviceNameService = deviceNameService;
            _deviceWatcher = deviceWatcher;
        }

        /// <summary>
        /// Each call creates a new constraint that subscribes itself to the shared watcher, so two
        /// calls with one attribute yield two independent instances.
        /// </summary>
        public IConstraint CreateConstraint(PrecisionTouchpadConstraintAttribute constraintAttribute)
        {
            return new PrecisionTouchpadConstraint(constraintAttribute, _deviceNameService, _deviceWatcher);
        }
    }
}
