/*
 * Wraps a native notification handle and exposes its type and payload, querying the interop layer
 * on every access instead of caching. The payload comes back as a generic interaction object built
 * by the owning context.
 */
using System;
using Tobii.EyeX.Framework;
using Tobii.Interaction.Client;
using Tobii.Interaction.Client.Interop;
using Tobii.Interaction.Framework;

namespace Tobii.EyeX.Client
{
    using EyeX = Tobii.Interaction.Client.Interop.EyeX;

    public class Notification : InteractionObject<Notification>, INotification
    {

        internal Notification(Context context, IntPtr hNotification)
            : base(context, hNotification, true)
        {
        }

        public NotificationType NotificationType
        {
            get
            {
                NotificationType result;
                EyeX.GetNotificationType(this, out result).Validate();
                return result;
            }
        }

        public InteractionObject Data
        {
            get
            {
                IntPtr hObject;
                // Validate accepts NullInteractionObject as a valid outcome here; when it returns
                // false the notification has no payload and null is returned instead of a wrapper.
                if (EyeX.GetNotificationData(this, out hObject).Validate(ResultCode.NullInteractionObject))
                {
                    return Context.CreateInteractionObject(hObject);
                }
                return null;
            }
        }

        IInteractionObject INotification.Data { get { return Data; } }

    }
}
