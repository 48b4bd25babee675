/*
 * Owns a native window handle created from default CreateParams in the constructor and destroyed
 * on Dispose, so other code has a window that can receive messages.
 */
using System;
using System.Windows.Forms;

namespace Tobii.Experience.Streaming.WindowsAdapter.Core
{
    internal sealed class MessageWindow : NativeWindow, IDisposable
    {
        public MessageWindow()
        {
            var cp = new CreateParams();
            CreateHandle(cp);
        }

        public void Dispose()
        {
            DestroyHandle();
        }
    }
}
