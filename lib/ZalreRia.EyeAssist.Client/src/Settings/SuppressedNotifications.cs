namespace ZalreRia.EyeAssist.Client.Settings
{
    using System;
    using System.Collections.Generic;
    using System.Linq;

    /// <summary>
    /// The kinds of notification the EyeAssist programs show (see Applet.SmorgasbordApplication).
    /// </summary>
    public enum NotificationType
    {
        CouldNotConnectToEngine,
        CoreEyeTrackingUnavailable
    }

    /// <summary>
    /// Which notification types the user has muted. Stored as one setting: the muted types' names,
    /// comma separated.
    /// </summary>
    public class SuppressedNotifications
    {
        private readonly HashSet<NotificationType> _suppressed = new HashSet<NotificationType>();

        public static IEnumerable<NotificationType> AllNotificationTypes
        {
            get { return Enum.GetValues(typeof(NotificationType)).Cast<NotificationType>(); }
        }

        public IEnumerable<NotificationType> AllSuppressedNotificationTypes
        {
            get { return _suppressed.ToList(); }
        }

        public bool IsSuppressed(NotificationType notificationType)
        {
            return _suppressed.Contains(notificationType);
        }

        public void SetIsSuppressed(NotificationType notificationType, bool isSuppressed)
        {
            if (isSuppressed)
            {
                _suppressed.Add(notificationType);
            }
            else
            {
                _suppressed.Remove(notificationType);
            }
        }

        /// <summary>
        /// Unknown names are skipped.
        /// </summary>
        public static SuppressedNotifications Parse(string value)
        {
            var notifications = new SuppressedNotifications();
            foreach (var name in (value ?? string.Empty).Split(new[] { ',' }, StringSplitOptions.RemoveEmptyEntries))
            {
                NotificationType notificationType;
                if (Enum.TryParse(name.Trim(), out notificationType))
                {
                    notifications._suppressed.Add(notificationType);
                }
            }

            return notifications;
        }

        public override string ToString()
        {
            return string.Join(",", _suppressed.OrderBy(t => t));
        }
    }
}
