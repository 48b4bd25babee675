/*
 * Builds a SynapticsTouchpadConstraint for each constraint attribute it is given and hands every
 * one the same SynapticsTouchpadInfoProvider from the constructor, so all constraints read the
 * driver version through one provider and its cached value.
 */
using Tobii.EyeX.Interaction.Settings.AvailabilityControl;
using Tobii.EyeX.Interaction.Settings.AvailabilityControl.ConstraintAttributes;

namespace Tobii.EyeX.Interaction.Modules.TouchPad
{
    public class SynapticsTouchpadConstraintFactory :
        IConstraintFactory<SynapticsTouchpadConstraintAttribute>
    {
        private readonly SynapticsTouchpadInfoProvider _synapticsTouchpadInfoProvider;

        public SynapticsTouchpadConstraintFactory(SynapticsTouchpadInfoProvider synapticsTouchpadInfoProvider)
        {
            _synapticsTouchpadInfoProvider = synapticsTouchpadInfoProvider;
        }

        public IConstraint CreateConstraint(SynapticsTouchpadConstraintAttribute constraintAttribute)
        {
            return new SynapticsTouchpadConstraint(constraintAttribute, _synapticsTouchpadInfoProvider);
        }
    }
}
