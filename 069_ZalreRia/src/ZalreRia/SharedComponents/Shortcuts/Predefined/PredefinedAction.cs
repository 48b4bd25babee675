namespace ZalreRia.SharedComponents.Shortcuts.Predefined
{
    using System;

    /// <summary>
    /// The system actions predefined shortcuts can run; two actions are equal when their names are.
    /// </summary>
    public sealed class PredefinedAction : IPredefinedAction, IEquatable<IPredefinedAction>
    {
        public static readonly PredefinedAction AppSwitcher = new PredefinedAction("AppSwitcher");
        public static readonly PredefinedAction Browser = new PredefinedAction("Browser");
        public static readonly PredefinedAction ShowDesktop = new PredefinedAction("ShowDesktop");
        public static readonly PredefinedAction Charms = new PredefinedAction("Charms");
        public static readonly PredefinedAction Search = new PredefinedAction("Search");
        public static readonly PredefinedAction Copy = new PredefinedAction("Copy");
        public static readonly PredefinedAction Cut = new PredefinedAction("Cut");
        public static readonly PredefinedAction Paste = new PredefinedAction("Paste");
        public static readonly PredefinedAction Print = new PredefinedAction("Print");
        public static readonly PredefinedAction Mute = new PredefinedAction("Mute");
        public static readonly PredefinedAction VolumeUp = new PredefinedAction("VolumeUp");
        public static readonly PredefinedAction VolumeDown = new PredefinedAction("VolumeDown");
        public static readonly PredefinedAction WindowsStartButton = new PredefinedAction("WindowsStartButton");
        public static readonly PredefinedAction Back = new PredefinedAction("Back");
        public static readonly PredefinedAction Forward = new PredefinedAction("Forward");
        public static readonly PredefinedAction Undo = new PredefinedAction("Undo");
        public static readonly PredefinedAction MinimizeWindow = new PredefinedAction("MinimizeWindow");
        public static readonly PredefinedAction MaximizeWindow = new PredefinedAction("MaximizeWindow");
        public static readonly PredefinedAction CloseWindow = new PredefinedAction("CloseWindow");
        public static readonly PredefinedAction LaunchSpeechRecognition = new PredefinedAction("LaunchSpeechRecognition");
        public static readonly PredefinedAction Cortana = new PredefinedAction("Cortana");
        public static readonly PredefinedAction ActionCenter = new PredefinedAction("ActionCenter");
        public static readonly PredefinedAction TaskView = new PredefinedAction("TaskView");

        private PredefinedAction(string name)
        {
            Name = name;
        }

        public string Name { get; private set; }

        public bool Equals(IPredefinedAction other)
        {
            return other != null && string.Equals(Name, other.Name, StringComparison.Ordinal);
        }

        public override bool Equals(object obj)
        {
            return Equals(obj as IPredefinedAction);
        }

        public override int GetHashCode()
        {
            return Name.GetHashCode();
        }

        public override string ToString()
        {
            return Name;
        }
    }
}
