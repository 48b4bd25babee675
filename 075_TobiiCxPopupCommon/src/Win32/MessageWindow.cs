using System;
using System.Windows.Forms;
using Tobii.Cx.Popup.Common.Utilities;

namespace Tobii.Cx.Popup.Common.Win32
{
    /// <summary>
    /// A hidden top-level window that receives the messages broadcast to all windows and raises
    /// Message for each of them.
    /// </summary>
    public class MessageWindow : NativeWindow, IDisposable
    {
        public MessageWindow()
        {
            CreateHandle(new CreateParams());
        }

        public event EventHandler<ParameterizedEventArgs<Message>> Message;

        protected override void WndProc(ref Message m)
        {
            EventHelper.Fire(Message, this, new ParameterizedEventArgs<Message>(m));
            base.WndProc(ref m);
        }

        public void Dispose()
        {
            DestroyHandle();
        }
    }
}
