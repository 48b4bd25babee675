namespace Tobii.GazeSelection.Taskbar.Views
{
    using System.Collections.Generic;
    using System.Windows;
    using Tobii.GazeSelection.Taskbar.Views.BarWindows;

    /// <summary>
    /// Something more a docked window does, added by the program (e.g. keeping it topmost).
    /// </summary>
    public interface IDockWindowFeature
    {
        void AddFeatureToWindow(DockedWindow window);
    }

    /// <summary>
    /// The program's hold on the taskbar the launcher put up.
    /// </summary>
    public interface IDockWindowHandler
    {
        DockedWindow Window { get; }

        /// <summary>
        /// The windows that belong to the dock.
        /// </summary>
        IEnumerable<Window> Windows();

        void ToggleVisibility();

        void Close();
    }
}
