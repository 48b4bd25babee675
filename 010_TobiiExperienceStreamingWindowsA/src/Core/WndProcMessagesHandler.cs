/*
 * Creates its own MessageWindow and attaches to that handle with AssignHandle. Every message sent
 * to the window is raised through MessageReceived before default processing. Dispose destroys the
 * owned window.
 */
using System;
using System.Windows.Forms;

namespace Tobii.Experience.Streaming.WindowsAdapter.Core
{
    internal class WndProcMessagesHandler : NativeWindow, IDisposable
    {
        public delegate void WndProcMessageReceived(Message message);

        public WndProcMessagesHandler()
        {
            _window = new MessageWindow();
            AssignHandle(_window.Handle);
        }

        public event WndProcMessageReceived MessageReceived;
        private MessageWindow _window;

        public void Dispose()
        {
            _window?.Dispose();
            _window = null;
        }

        protected override void WndProc(ref Message m)
        {
            // Subscribers receive a copy of the Message struct, so they cannot change the message
            // or its result.
            MessageReceived?.Invoke(m);

            base.WndProc(ref m);
        }
    }
}
