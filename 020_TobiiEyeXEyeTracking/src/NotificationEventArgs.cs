/*
 * Carries one Stream Engine notification as event data; the value is set once at construction and
 * cannot change.
 */
using System;
using Tobii.StreamEngine;

namespace Tobii.EyeX.EyeTracking
{
    public class NotificationEventArgs : EventArgs
    {
        public NotificationEventArgs(tobii_notification_t notification)
        {
            Notification = notification;
        }

        public tobii_notification_t Notification { get; }
    }
}
