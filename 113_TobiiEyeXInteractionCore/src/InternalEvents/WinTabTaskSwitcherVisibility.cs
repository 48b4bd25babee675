namespace Tobii.EyeX.Interaction.Foundation.InternalEvents
{
    /// <summary>
    /// Conveys whether the Task Switcher is activated or not using alt, win and tab combinations
    /// </summary>
    public class WinTabTaskSwitcherVisibility
    {
        /// <summary>
        /// Immutable; IsVisible is set only here in the constructor.
        /// </summary>
        public WinTabTaskSwitcherVisibility (bool isVisible)
        {
            IsVisible = isVisible;
        }

        /// <summary>
        /// Whether or not we consider the Task Switcher visible or not
        /// </summary>
        public bool IsVisible { get;  }
    }
}
