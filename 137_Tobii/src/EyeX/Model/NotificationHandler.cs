namespace Tobii.EyeX.Model
{
    /// <summary>
    /// Prototype of the notification receiver function.
    /// </summary>
    /// <returns>void</returns>
    public delegate void NotificationHandler(Notification notification);
}
