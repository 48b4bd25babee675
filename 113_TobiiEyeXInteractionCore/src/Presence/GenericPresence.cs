/*
 * Converts presence states between two device stream enums, the user-presence status and the
 * presence status, and one generic status enum that holds the labels of both. Each conversion is
 * an extension method with a nullable overload that forwards to the non-nullable switch. Present
 * and Away come from the presence family, while LookingAtScreen and LookingAway come from the
 * user-presence family. Converting out folds the other family's labels onto the matching ones.
 * ToGenericPresenceEventArgs wraps a generic status for event delivery and tags it with the source
 * family it belongs to.
 */
using System;
using Tobii.Tech.NETCommon.TrackingDevice.API;
using Tobii.Experience.Streaming.Domain.Streams.Device.Presence;
using Tobii.Experience.Streaming.Domain.Streams.Device.UserPresence;

namespace Tobii.EyeX.Interaction.Core.Presence
{
    public static class GenericPresence
    {
        public enum GenericPresenceStatus
        {
            Unknown,
            Present,
            Away,
            LookingAtScreen,
            LookingAway
        }

        /// <summary>
        /// Source records which stream family a status label belongs to, as assigned in
        /// ToGenericPresenceEventArgs.
        /// </summary>
        public enum GenericPresenceSource
        {
            Presence,
            UserPresence,
            Hid
        }

        /// <summary>
        /// Both fields are public and writable, so a handler can change the args after they are
        /// built.
        /// </summary>
        public class GenericPresenceEventArgs : EventArgs
        {
            public GenericPresenceStatus PresenceStatus;
            public GenericPresenceSource Source;
        }

        /// <summary>
        /// A null input stays null; a non-null value goes through the switch overload below.
        /// </summary>
        public static UserPresenceStatus? ToUserPresenceStatus(this GenericPresenceStatus? presenceStatus)
        {
            return presenceStatus?.ToUserPresenceStatus();
        }

        /// <summary>
        /// Maps both families onto the two user-presence labels. Present becomes LookingAtScreen,
        /// so a round trip through ToGenericPresenceStatus turns Present into LookingAtScreen, not
        /// back to Present. This method either returns a value or throws; it never returns null.
        /// </summary>
        public static UserPresenceStatus? ToUserPresenceStatus(this GenericPresenceStatus presenceStatus)
        {
            switch (presenceStatus)
            {
                case GenericPresenceStatus.Unknown:
                    return Tobii.Experience.Streaming.Domain.Streams.Device.UserPresence.UserPresenceStatus.Unknown;
                case GenericPresenceStatus.Present:
                case GenericPresenceStatus.LookingAtScreen:
                    return Tobii.Experience.Streaming.Domain.Streams.Device.UserPresence.UserPresenceStatus.LookingAtScreen;
                case GenericPresenceStatus.Away:
                case GenericPresenceStatus.LookingAway:
                    return Tobii.Experience.Streaming.Domain.Streams.Device.UserPresence.UserPresenceStatus.LookingAway;
                default:
                    // Reached only for values outside the named members, such as
                    // (GenericPresenceStatus)99 cast from an integer.
                    throw new ArgumentOutOfRangeException(nameof(presenceStatus), presenceStatus, null);
            }
        }

        public static Tobii.Experience.Streaming.Domain.Streams.Device.Presence.PresenceStatus? ToPresenceStatus(
            this GenericPresenceStatus? presenceStatus)
        {
            return presenceStatus?.ToPresenceStatus();
        }

        /// <summary>
        /// This is the mirror of ToUserPresenceStatus. LookingAtScreen folds to Present and
        /// LookingAway folds to Away, so user-presence detail is lost on the way out.
        /// </summary>
        public static Tobii.Experience.Streaming.Domain.Streams.Device.Presence.PresenceStatus? ToPresenceStatus(
            this GenericPresenceStatus presenceStatus)
        {
            switch (presenceStatus)
            {
                case GenericPresenceStatus.Unknown:
                    return Tobii.Experience.Streaming.Domain.Streams.Device.Presence.PresenceStatus.Unknown;
                case GenericPresenceStatus.Present:
                case GenericPresenceStatus.LookingAtScreen:
                    return Tobii.Experience.Streaming.Domain.Streams.Device.Presence.PresenceStatus.Present;
                case GenericPresenceStatus.Away:
                case GenericPresenceStatus.LookingAway:
                    return Tobii.Experience.Streaming.Domain.Streams.Device.Presence.PresenceStatus.Away;
                default:
                    throw new ArgumentOutOfRangeException(nameof(presenceStatus), presenceStatus, null);
            }
        }

        /// <summary>
        /// Unlike the outward conversions, a null input here yields Unknown rather than null, so
        /// callers always get a non-null generic status.
        /// </summary>
        public static GenericPresenceStatus ToGenericPresenceStatus(this UserPresenceStatus? userPresenceStatus)
        {
            return userPresenceStatus != null ? userPresenceStatus.Value.ToGenericPresenceStatus() : GenericPresenceStatus.Unknown;
        }

        public static GenericPresenceStatus ToGenericPresenceStatus(this PresenceStatus? presenceStatus)
        {
            return presenceStatus != null ? presenceStatus.Value.ToGenericPresenceStatus() : GenericPresenceStatus.Unknown;
        }

        /// <summary>
        /// Only the three user-presence labels are handled, and each maps to its same-named generic
        /// label. Any other underlying value throws.
        /// </summary>
        public static GenericPresenceStatus ToGenericPresenceStatus(this UserPresenceStatus userPresenceStatus)
        {
            switch (userPresenceStatus)
            {
                case Tobii.Experience.Streaming.Domain.Streams.Device.UserPresence.UserPresenceStatus.LookingAtScreen:
                    return GenericPresenceStatus.LookingAtScreen;
                case Tobii.Experience.Streaming.Domain.Streams.Device.UserPresence.UserPresenceStatus.LookingAway:
                    return GenericPresenceStatus.LookingAway;
                case Tobii.Experience.Streaming.Domain.Streams.Device.UserPresence.UserPresenceStatus.Unknown:
                    return GenericPresenceStatus.Unknown;
                default:
                    throw new ArgumentOutOfRangeException(nameof(userPresenceStatus), userPresenceStatus, null);
            }
        }

        public static GenericPresenceStatus ToGenericPresenceStatus(this PresenceStatus presenceStatus)
        {
            switch (presenceStatus)
            {
                case PresenceStatus.Present:
                    return GenericPresenceStatus.Present;
                case PresenceStatus.Away:
                    return GenericPresenceStatus.Away;
                // None and Unknown both collapse to Unknown, so None cannot be recovered in the
                // reverse mapping. (In the domain enum None is Unknown's alias: one label.)
                case PresenceStatus.Unknown:
                    return GenericPresenceStatus.Unknown;
                default:
                    throw new ArgumentOutOfRangeException(nameof(presenceStatus), presenceStatus, null);
            }
        }

        /// <summary>
        /// The source is chosen from the status label's family. Unknown appears in both families,
        /// and it is attributed to Presence. A status such as LookingAway gives Source
        /// UserPresence.
        /// </summary>
        public static GenericPresenceEventArgs ToGenericPresenceEventArgs(
            this GenericPresenceStatus genericPresenceStatus)
        {
            switch (genericPresenceStatus)
            {
                case GenericPresenceStatus.LookingAtScreen:
                case GenericPresenceStatus.LookingAway:
                    return new GenericPresenceEventArgs
                    {
                        PresenceStatus = genericPresenceStatus,
                        Source = GenericPresenceSource.UserPresence
                    };
                case GenericPresenceStatus.Present:
                case GenericPresenceStatus.Away:
                    return new GenericPresenceEventArgs
                    {
                        PresenceStatus = genericPresenceStatus,
                        Source = GenericPresenceSource.Presence
                    };
                // This branch builds the same args as the Present/Away branch.
                case GenericPresenceStatus.Unknown:
                    return new GenericPresenceEventArgs
                    {
                        PresenceStatus = genericPresenceStatus,
                        Source = GenericPresenceSource.Presence
                    };
                default:
                    throw new ArgumentOutOfRangeException(nameof(genericPresenceStatus), genericPresenceStatus, null);
            }
        }
    }
}
