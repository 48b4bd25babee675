namespace ZalreRia.EyeAssist.Tutorial.Models.WindowsControl
{
    /// <summary>
    /// The page names of the Windows Control tutorial, in the order the steps follow each other.
    /// </summary>
    public class WindowsControlTutorialStepName
    {
        public const string Root = "WindowsControl.Tutorial";
        public const string Introduction = Root + ".Introduction";
        public const string Controller = Root + ".Controller";
        public const string Taskbar = Root + ".Taskbar";
        public const string ClickTasks = Root + ".ClickTasks";
        public const string LeftClick = Root + ".LeftClick";
        public const string Activations = Root + ".Activations";
        public const string KeyboardIntroduction = Root + ".KeyboardIntroduction";
        public const string KeyboardHighlighted = Root + ".KeyboardHighlighted";
        public const string KeyboardTasks = Root + ".KeyboardTasks";
        public const string ShortcutsIntroduction = Root + ".ShortcutsIntroduction";
        public const string ShortcutsHighlighted = Root + ".ShortcutsHighlighted";
        public const string DragAndDropIntroduction = Root + ".DragAndDropIntroduction";
        public const string DragAndDropHighlighted = Root + ".DragAndDropHighlighted";
        public const string ScrollIntroduction = Root + ".ScrollIntroduction";
        public const string ScrollHighlighted = Root + ".ScrollHighlighted";
        public const string ScrollStop = Root + ".ScrollStop";
        public const string StickyTasks = Root + ".StickyTasks";
        public const string StickyLeftClick = Root + ".StickyLeftClick";
        public const string StickyTasksSelection = Root + ".StickyTasksSelection";
        public const string StickyMoveCursor = Root + ".StickyMoveCursor";
        public const string Finish = Root + ".Finish";
    }
}
