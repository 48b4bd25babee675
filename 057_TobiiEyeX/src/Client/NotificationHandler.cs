namespace Tobii.EyeX.Client
{
    /// <summary>
    /// Represents a method which is called when a notification is sent from the EyeX Engine.
    /// </summary>
    /// <param name="notification">Notification</param>
    public delegate void NotificationHandler(Notification notification);
}
