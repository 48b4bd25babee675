/*
 * Permanent constraint that maps a fixed Windows Hello state to a level. It tests the state
 * against the attribute's bit filter once, in the constructor.
 */
using System;
using Tobii.EyeX.Interaction.Settings.AvailabilityControl;
using Tobii.EyeX.Interaction.Settings.AvailabilityControl.ConstraintAttributes;

namespace Tobii.EyeX.Interaction.Core.Constraints
{
    public class WindowsHelloConstraint : IConstraint
    {
        private readonly WindowsHelloConstraintAttribute _constraintAttribute;
        private readonly WindowsHelloState _windowsHelloState;
        public bool IsPermanent { get; } = true;

        internal WindowsHelloConstraint(
            WindowsHelloConstraintAttribute constraintAttribute,
            WindowsHelloState windowsHelloState)
        {
            _constraintAttribute = constraintAttribute;
            _windowsHelloState = windowsHelloState;

            UpdateConstraintLevel();
        }

        public ConstraintLevel ConstraintLevel { get; private set; }

        public event EventHandler ConstraintLevelChanged
        {
            // Handlers are dropped; the state is a snapshot, so the level cannot change after
            // construction.
            add { }
            remove { }
        }

        private void UpdateConstraintLevel()
        {
            // Bitwise overlap test: state 2 with filter 3 gives 2, so TrueValue; state 4 with
            // filter 3 gives 0, so FalseValue; a state of 0 always gives FalseValue.
            var helloState = (int)_windowsHelloState;
            var enabled = (int)_constraintAttribute.WindowsHelloStateFilter;

            ConstraintLevel = (helloState & enabled) == 0
                ? _constraintAttribute.FalseValue
                : _constraintAttribute.TrueValue;
        }
    }
}
