using System.Collections.Generic;
using System.Linq;
using System.Windows.Forms;


namespace Tobii.EyeX
{

    /// <summary>
    /// A class that contains extensions methods for activatable behaviors.
    /// </summary>
    public static class FormsActivatableBehaviorExtensions
    {

        /// <summary>
        /// Allows clicking of any button, checkbox or radiobutton control to make it send a click event.
        /// </summary>
        /// <param name="behavior">The behavior to modify.</param>
        /// <param name="agent">The agent to use for finding controls.</param>
        /// <returns>The behavior.</returns>
        public static ActivatableBehavior EnableAutoClickForButtonBaseControl(
            this ActivatableBehavior behavior,
            FormsInteractorAgent agent)
        {
            // A fresh GUID keys each handler, so calling this twice on one behavior registers two
            // handlers and clicks twice.
            behavior.AddActivatedEventHandler(System.Guid.NewGuid(),
                args => agent.BeginInvokeOnControl(args.InteractorId, control =>
                {
                    // Focus moves to the control first so the click behaves like a user selecting
                    // it.
                    control.Select();

                    var button = control as Button;
                    if (button != null)
                    {
                        button.PerformClick();
                        return;
                    }

                    var checkbox = control as CheckBox;
                    if (checkbox != null)
                    {
                        // A check box is toggled directly instead of clicked, which skips its
                        // click event but still raises CheckedChanged.
                        checkbox.Checked = !checkbox.Checked;
                        return;
                    }

                    var radioButton = control as RadioButton;
                    if (radioButton != null)
                        radioButton.PerformClick();
                }));

            return behavior;
        }

        /// <summary>
        /// Allows clicking of any button, checkbox or radiobutton control to make it send a click event.
        /// </summary>
        /// <param name="behaviors">The behaviors to modify.</param>
        /// <param name="agent">The agent to use for finding controls.</param>
        /// <returns>The behaviors.</returns>
        public static IEnumerable<ActivatableBehavior> EnableAutoClickForButtonBaseControl(
            this IEnumerable<ActivatableBehavior> behaviors,
            FormsInteractorAgent agent)
        {
            // The sequence is materialised once so a lazy source is not enumerated twice and the
            // returned items are the same objects that were modified.
            var array = behaviors as ActivatableBehavior[] ?? behaviors.ToArray();
            foreach (var b in array)
                b.EnableAutoClickForButtonBaseControl(agent);
            return array;
        }

    }

}
