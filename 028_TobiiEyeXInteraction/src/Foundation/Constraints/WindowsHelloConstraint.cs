/*
 * Turns a Windows Hello state snapshot into a fixed constraint level by testing it against the
 * attribute's flag filter once, at construction.
 */
using System;
using Tobii.EyeX.Interaction.Settings.AvailabilityControl;
using Tobii.EyeX.Interaction.Settings.AvailabilityControl.ConstraintAttributes;

namespace Tobii.EyeX.Interaction.Foundation.Constraints
{
    public class WindowsHelloConstraint : IConstraint
    {
        private readonly WindowsHelloConstraintAttribute _constraintAttribute;
        private readonly WindowsHelloState _windowsHelloState;


        public bool IsPermanent { get; } = true;


        internal WindowsHelloConstraint(WindowsHelloConstraintAttribute constraintAttribute, WindowsHelloState windowsHelloState)
        {
            _constraintAttribute = constraintAttribute;
            _windowsHelloState = windowsHelloState;

            UpdateConstraintLevel();
        }


        public ConstraintLevel ConstraintLevel { get; private set; }
        /// <summary>
        /// Add and remove do nothing, so handlers are never called; the level cannot change after
        /// construction.
        /// </summary>
        public event EventHandler ConstraintLevelChanged { add { } remove {} }


        private void UpdateConstraintLevel()
        {
            // Any shared bit gives TrueValue: state 0b0110 with filter 0b0100 gives 4, so
            // TrueValue; the same state with filter 0b1000 gives 0, so FalseValue.
            int constraintFilterState = (int) _windowsHelloState & (int) _constraintAttribute.WindowsHelloStateFilter;
            ConstraintLevel = constraintFilterState != 0 ? _constraintAttribute.TrueValue : _constraintAttribute.FalseValue;
        }
    }
}
