namespace Tobii.EyeX.Interaction.TemporaryCommon
{
    using System;
    using System.Text;
    using Tobii.Tech.NETCommon.ClrExtensions;
    using Tobii.Tech.NETCommon.Interop;
    using Tobii.Tech.NETCommon.Logging;

    /// <summary>
    /// Keeps track of when drag-and-drop operations have started and ended.
    /// </summary>
    public class DragAndDropManager : DisposableBase, IDragAndDropManager
    {
        private const uint EventObjectCreate = 0x8000;
        private const uint EventObjectDestroy = 0x8001;

        private readonly User32Facade _user32;
        private IntPtr _dragAndDropEventHandle;

        // NOTE: We could consider DRY:ing up the delegate reference and callback since it's more or less a copypasta from the DesktopManager.
        private readonly User32Facade.WinEventDelegate _dragAndDropCallback;
        /// <summary>
        /// One builder is reused for every event to avoid allocating per callback. Its capacity of
        /// 100 caps the length of the class name read.
        /// </summary>
        private readonly StringBuilder _classNameStringBuilder;

        /// <summary>
        /// Constructs a new instance of the drag and drop manager.
        /// </summary>
        public DragAndDropManager()
        {
            _user32 = new User32();
            _classNameStringBuilder = new StringBuilder(100);
            _dragAndDropCallback = OnDragAndDrop;

            // Flags 0 give an out-of-context hook for all processes, including this one. Every
            // window creation and destruction therefore reaches OnDragAndDrop, which has to stay
            // cheap. Callbacks arrive on the constructing thread.
            _dragAndDropEventHandle = _user32.SetWinEventHook(
                                          EventObjectCreate,
                                          EventObjectDestroy,
                                          IntPtr.Zero,
                                          _dragAndDropCallback,
                                          0, 0, 0);
        }

        private void OnDragAndDrop(IntPtr hwineventhook, uint eventtype, IntPtr hwnd, Int32 idobject, Int32 idchild, uint dweventthread, uint dwmseventtime)
        {
            // Clearing drops the previous event's class name before the next read.
            _classNameStringBuilder.Clear();
            _user32.GetClassName(hwnd, _classNameStringBuilder, _classNameStringBuilder.Capacity);

            // If the window that sent the event isn't a drag and drop window, we don't care
            // -- We test the class name and not the title because while UWP appears to work, Chrome didn't
            // -- (and we don't really care, the title could be anything, making it more restrictive)
            if (_classNameStringBuilder.ToString() != "SysDragImage")
            {
                return;
            }

            // IsDragging is set before the event is raised, so handlers read the new state.
            if (eventtype == EventObjectCreate)
            {
                this.LogDebug("Started drag and drop for " + hwnd);
                this.IsDragging = true;
                this.IsDraggingChanged(this, null);
            }
            else if (eventtype == EventObjectDestroy)
            {
                this.LogDebug("Stopped drag and drop for " + hwnd);
                this.IsDragging = false;
                this.IsDraggingChanged(this, null);
            }
            else
            {
                // The hook range covers only create and destroy, so no other event type is
                // expected here.
                throw new ArgumentException("Unhandled event type: " + eventtype);
            }
        }

        /// <summary>
        /// Raised when the drag and drop state changes.
        /// </summary>
        public event EventHandler IsDraggingChanged = delegate { };

        /// <summary>
        /// Whether or not the system is currently dragging a window across the screen (e.g. dragging a tab from Chrome)
        /// </summary>
        public bool IsDragging { get; private set; }

        protected override void DisposeNativeResources()
        {
            // This runs unconditionally, and the handle is zeroed afterwards.
            _user32.UnhookWinEvent(_dragAndDropEventHandle);
            _dragAndDropEventHandle = IntPtr.Zero;
        }
    }
}
