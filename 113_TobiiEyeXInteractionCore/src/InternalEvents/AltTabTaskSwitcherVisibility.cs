namespace Tobii.EyeX.Interaction.Foundation.InternalEvents
{
    /// <summary>
    /// Conveys whether the Task Switcher is activated or not using ALT-TAB
    /// </summary>
    public class AltTabTaskSwitcherVisibility
    {
        /// <summary>
        /// Immutable; IsVisible is set only here in the constructor.
        /// </summary>
        public AltTabTaskSwitcherVisibility (bool isVisible)
        {
            IsVisible = isVisible;
        }

        /// <summary>
        /// Whether or not we consider the Task Switcher visible or not
        /// </summary>
        public bool IsVisible { get;  }
    }
}
