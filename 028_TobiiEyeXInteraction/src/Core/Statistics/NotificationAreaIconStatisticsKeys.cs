/*
 * Statistics keys for the notification area icon: clicks and menu items under
 * notificationareaicon.menuitem., app launches under notificationareaicon.launch.
 * OpenExperienceApp and MenuItemOpenExperienceApp are distinct strings, so recording one does not
 * count toward the other.
 */
namespace Tobii.EyeX.Interaction.Core.Statistics
{
    public static class NotificationAreaIconStatisticsKeys
    {
        // Notification area icon statistics
        public const string LeftClick = "notificationareaicon.leftclick";
        public const string MenuItemOpenExperienceApp = "notificationareaicon.menuitem.openexperienceapp";
        public const string MenuItemQuitExperience = "notificationareaicon.menuitem.quitexperience";

        public const string MenuItemEnableDisable = "notificationareaicon.menuitem.enabledisable";

        // Experience App open statistics
        public const string OpenExperienceApp = "notificationareaicon.launch.experienceapp";
        public const string OpenWindowsStore = "notificationareaicon.launch.windowsstore";
    }
}
