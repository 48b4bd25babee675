/*
 * Event data for a keyboard show request: an optional dock side, null when none was given, and
 * whether Enter closes the keyboard.
 */
using System;

namespace Tobii.QuavaRia.Common.Data
{
    public class ShowKeyboardRequestedArgs : EventArgs
    {
        public ShowKeyboardRequestedArgs(WindowsControlKeyboardDockSide? dock, bool enterCloses)
        {
            Dock = dock;
            EnterCloses = enterCloses;
        }

        public bool EnterCloses { get; private set; }

        public WindowsControlKeyboardDockSide? Dock { get; private set; }
    }
}
