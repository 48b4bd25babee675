/*
 * Callback that receives one Notification object from the Framework namespace.
 */
namespace Tobii.EyeX.Client
{
    using Tobii.EyeX.Framework;

    public delegate void NotificationHandler(Notification notification);
}
