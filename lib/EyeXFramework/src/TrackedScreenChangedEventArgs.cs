using System;

namespace EyeXFramework
{
    public class TrackedScreenChangedEventArgs : EventArgs
    {
        public TrackedScreenChangedEventArgs(string trackedScreenDeviceName)
        {
            TrackedScreenDeviceName = trackedScreenDeviceName;
        }

        /// <summary>
        /// The device name of the screen the engine tracks (as System.Windows.Forms.Screen names it).
        /// </summary>
        public string TrackedScreenDeviceName { get; }
    }
}
