namespace Tobii.GazeSelection.Core
{
    using System;
    using System.Windows;

    /// <summary>
    /// What the workflows show, for the views to follow: the gaze keyboard (where it is docked) and
    /// the shortcuts. Process-wide, like the kernel's workflows.
    /// </summary>
    public sealed class WorkflowPresentation
    {
        private static readonly Lazy<WorkflowPresentation> LazyInstance = new Lazy<WorkflowPresentation>(() => new WorkflowPresentation());

        private WorkflowPresentation()
        {
        }

        public static WorkflowPresentation Instance
        {
            get { return LazyInstance.Value; }
        }

        /// <summary>
        /// Raised after any property changed, on the thread that changed it.
        /// </summary>
        public event EventHandler Changed;

        public bool IsKeyboardOpen { get; private set; }

        /// <summary>
        /// Where the keyboard is docked, in desktop pixels.
        /// </summary>
        public Rect KeyboardBounds { get; private set; }

        public bool CloseKeyboardOnEnterClick { get; private set; }

        public bool IsShortcutsOpen { get; private set; }

        public void OpenKeyboard(Rect bounds, bool closeOnEnterClick)
        {
            IsKeyboardOpen = true;
            KeyboardBounds = bounds;
            CloseKeyboardOnEnterClick = closeOnEnterClick;
            Changed?.Invoke(this, EventArgs.Empty);
        }

        public void CloseKeyboard()
        {
            IsKeyboardOpen = false;
            Changed?.Invoke(this, EventArgs.Empty);
        }

        public void SetShortcutsOpen(bool isOpen)
        {
            IsShortcutsOpen = isOpen;
            Changed?.Invoke(this, EventArgs.Empty);
        }
    }
}
