namespace Tobii.EyeX.Interaction.Foundation.Localization
{
    /// <summary>
    /// Titles of the Windows shell's own windows (Start, action center, toasts, tray flyouts), used
    /// to find those windows by title. These are the English titles.
    /// </summary>
    public class WindowsLocalizedStrings
    {
        public string StartName => "Start";

        public string ActionCenterName => "Action center";

        public string ToastNotificationName => "New notification";

        public string BatteryInformationName => "Battery information";

        public string DateAndTimeInformationName => "Date and time information";

        public string NetworkConnectionsName => "Network connections";
    }
}
