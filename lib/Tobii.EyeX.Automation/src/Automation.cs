using System.Collections.Generic;
using Uia = System.Windows.Automation;

namespace Tobii.EyeX.Automation
{
    /// <summary>
    /// Raised with the element that got the keyboard focus as the sender.
    /// </summary>
    public delegate void AutomationFocusChangedEventHandler(object sender, AutomationFocusChangedEventArgs e);

    public class AutomationFocusChangedEventArgs : System.EventArgs
    {
        internal AutomationFocusChangedEventArgs(int objectId, int childId)
        {
            ObjectId = objectId;
            ChildId = childId;
        }

        public int ObjectId { get; }

        public int ChildId { get; }
    }

    /// <summary>
    /// System-wide UI Automation events.
    /// </summary>
    public static class Automation
    {
        private static readonly Dictionary<AutomationFocusChangedEventHandler, Uia.AutomationFocusChangedEventHandler> FocusHandlers =
            new Dictionary<AutomationFocusChangedEventHandler, Uia.AutomationFocusChangedEventHandler>();

        public static void AddAutomationFocusChangedEventHandler(AutomationFocusChangedEventHandler handler)
        {
            Uia.AutomationFocusChangedEventHandler native = (sender, e) =>
                handler(AutomationElementWrapper.Wrap(sender as Uia.AutomationElement), new AutomationFocusChangedEventArgs(e.ObjectId, e.ChildId));
            lock (FocusHandlers)
            {
                FocusHandlers[handler] = native;
            }

            Uia.Automation.AddAutomationFocusChangedEventHandler(native);
        }

        public static void RemoveAutomationFocusChangedEventHandler(AutomationFocusChangedEventHandler handler)
        {
            Uia.AutomationFocusChangedEventHandler native;
            lock (FocusHandlers)
            {
                if (!FocusHandlers.TryGetValue(handler, out native))
                {
                    return;
                }

                FocusHandlers.Remove(handler);
            }

            Uia.Automation.RemoveAutomationFocusChangedEventHandler(native);
        }
    }
}
