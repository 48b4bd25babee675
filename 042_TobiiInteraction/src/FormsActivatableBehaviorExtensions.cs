namespace Tobii.Interaction
{
    using System.Collections.Generic;
    using System.Diagnostics.CodeAnalysis;
    using System.Linq;
    using System.Windows.Forms;

    /// <summary>
    /// Extension methods for the <see cref="ActivatableBehavior"/> class.
    /// </summary>
    internal static class FormsActivatableBehaviorExtensions
    {
        #region Public static methods

        /// <summary>
        /// Enables automatic mouse click for a <see cref="ButtonBase"/> Windows Forms control when the <see cref="ActivatableBehavior"/> is activated.
        /// </summary>
        /// <param name="behavior">The activatable behavior.</param>
        /// <param name="agent">The Forms interactor agent.</param>
        /// <returns>The activatable behavior.</returns>
        public static ActivatableBehavior EnableAutoClickForButtonBaseControl(this ActivatableBehavior behavior, FormsInteractorAgent agent)
        {
            // Each call registers under a new Guid, so calling this twice on the same behavior
            // adds two handlers and clicks twice.
            behavior.AddActivatedEventHandler(

                key: System.Guid.NewGuid(),

                handler: (BehaviorEventArgs args) => agent.BeginInvokeOnControl(args.InteractorId, (control) =>
                {
                    // Selecting first moves focus to the control, as a real mouse press would,
                    // before the click runs.
                    control.Select();

                    var buttonControl = control as Button;

                    if (buttonControl != null)
                    {
                        buttonControl.PerformClick();
                        return;
                    }

                    var checkBoxControl = control as CheckBox;

                    if (checkBoxControl != null)
                    {
                        // A check box is toggled through Checked instead of PerformClick; this
                        // does not pass through the three-state cycle.
                        checkBoxControl.Checked = !checkBoxControl.Checked;
                        return;
                    }

                    var radioButtonControl = control as RadioButton;

                    if (radioButtonControl != null)
                    {
                        radioButtonControl.PerformClick();
                        return;
                    }
                }));

            return behavior;
        }

        /// <summary>
        /// Enables automatic click for a <see cref="ButtonBase"/> Windows Forms control when the <see cref="ActivatableBehavior"/> is activated.
        /// </summary>
        /// <param name="behaviors">The activatable behaviors.</param>
        /// <param name="agent">The Forms interactor agent.</param>
        /// <returns>The activatable behaviors.</returns>
        [SuppressMessage("Microsoft.Design", "CA1006:DoNotNestGenericTypesInMemberSignatures", Justification = "Well, it is nice to chain \"returning\" behavior calls.")]
        public static IEnumerable<ActivatableBehavior> EnableAutoClickForButtonBaseControl(this IEnumerable<ActivatableBehavior> behaviors, FormsInteractorAgent agent)
        {
            // The sequence is read into an array once, so a lazy query runs only once and the
            // returned behaviors are the ones that were changed.
            var behaviorsArray = behaviors as ActivatableBehavior[] ?? behaviors.ToArray();
            
            foreach (var behavior in behaviorsArray)
            {
                behavior.EnableAutoClickForButtonBaseControl(agent);
            }

            return behaviorsArray;
        }

        #endregion Public static methods
    }
}
