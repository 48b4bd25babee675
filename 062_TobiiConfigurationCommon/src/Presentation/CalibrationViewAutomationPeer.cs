using System.Windows;
using System.Windows.Automation.Peers;

namespace Tobii.Configuration.Common.Presentation
{
    /// <summary>
    /// Exposes a configuration view to UI automation under its own class name, with its elements
    /// as children.
    /// </summary>
    public class CalibrationViewAutomationPeer : FrameworkElementAutomationPeer
    {
        public CalibrationViewAutomationPeer(FrameworkElement owner) : base(owner)
        {
        }

        protected override string GetClassNameCore()
        {
            return Owner.GetType().Name;
        }

        protected override AutomationControlType GetAutomationControlTypeCore()
        {
            return AutomationControlType.Pane;
        }
    }
}
