using System;
using System.Linq;

namespace Tobii.EyeX.EyeTracking.StateComponents
{
    public class TrackingSpaceGeometryIdentifier : IEquatable<TrackingSpaceGeometryIdentifier>
    {
        private const string IdentifierSeparator = " && ";
        public Uri TrackerUri { get; }
        public string TrackingSpaceId { get; }
        public string MountingCradle { get; }

        private readonly Lazy<string> _stringRepresentation;

        public TrackingSpaceGeometryIdentifier(Uri trackerUri, string trackingSpaceId,
                                               string mountingCradle = null)
        {
            if (trackerUri == null)
            {
                throw new ArgumentNullException(nameof(trackerUri));
            }
            // An empty id is rejected too, still as ArgumentNullException.
            if (string.IsNullOrEmpty(trackingSpaceId))
            {
                throw new ArgumentNullException(nameof(trackingSpaceId));
            }
            // An ordinal "Default" cradle becomes null. It then equals an identifier with no
            // cradle and is left out of the string form.
            if (mountingCradle != null && "Default".Equals(mountingCradle))
            {
                mountingCradle = null;
            }

            TrackerUri = trackerUri;
            TrackingSpaceId = trackingSpaceId;
            MountingCradle = mountingCradle;
            // Built on first use and cached. None of the properties can change after construction.
            _stringRepresentation =
                new Lazy<string>(
                    () =>
                    {
                        var stringRepresentation = string.Join(IdentifierSeparator,
                                                               TrackerUri.OriginalString, TrackingSpaceId);
                        if (!string.IsNullOrEmpty(MountingCradle))
                        {
                            stringRepresentation = string.Join(IdentifierSeparator,
                                                               stringRepresentation, MountingCradle);
                        }
                        return stringRepresentation;
                    });
        }

        /// <summary>
        /// Will create a tracking space geometry identifier from the supplied mapping data by
        /// parsing the supplied string.
        /// </summary>
        /// <param name="trackingSpaceGeometryIdentifier">The tracking space geometry identifier as presented by <see cref="ToString"/>.</param>
        public static TrackingSpaceGeometryIdentifier ParseString(string trackingSpaceGeometryIdentifier)
        {
            // Empty pieces are dropped and each part is trimmed. Only 2 or 3 parts are accepted. A
            // part that itself contains " && " does not round-trip.
            var parts = trackingSpaceGeometryIdentifier.Split(new[] { IdentifierSeparator }, StringSplitOptions.RemoveEmptyEntries);
            if (parts.Length != 2 && parts.Length != 3)
            {
                throw new ArgumentException(
                    $"Invalid tracking space geometry identifier: \"{trackingSpaceGeometryIdentifier}\"");
            }

            var splittedParts = parts.Select(part => part.Trim()).ToList();
            // A first part that is not a valid absolute URI makes the Uri constructor throw.
            return new TrackingSpaceGeometryIdentifier(new Uri(splittedParts[0]),
                splittedParts[1], splittedParts.Count == 3 ? splittedParts[2] : null);
        }

        /// <summary>
        /// Converts the instance to its string representation.
        /// </summary>
        /// <returns>A string representation of the instance.</returns>
        public override string ToString()
        {
            return _stringRepresentation.Value;
        }

        /// <summary>
        /// Converts a tracking space geometry identifier to its string representation.
        /// </summary>
        /// <param name="id">The tracking space geometry identifier.</param>
        public static implicit operator string(TrackingSpaceGeometryIdentifier id)
        {
            return id.ToString();
        }

        /// <summary>
        /// Converts a string identifier to a tracking space geometry identifier.
        /// </summary>
        /// <param name="id">The string identifier to be converted.</param>
        public static implicit operator TrackingSpaceGeometryIdentifier(string id)
        {
            return ParseString(id);
        }

        /// <summary>
        /// Determines whether the specified object is equal to the current object.
        /// </summary>
        /// <param name="other">The object against which to compare.</param>
        /// <returns>true if the obejcts are considered equal; otherwise, false. </returns>
        public bool Equals(TrackingSpaceGeometryIdentifier other)
        {
            if (other == null)
                return false;

            if (ReferenceEquals(this, other))
                return true;

            // The URIs are compared with Uri equality rather than by OriginalString. Two equal
            // identifiers can therefore print differently.
            return Equals(TrackerUri, other.TrackerUri) &&
                   string.Equals(TrackingSpaceId, other.TrackingSpaceId) &&
                   string.Equals(MountingCradle, other.MountingCradle);
        }

        /// <summary>
        /// Determines whether the specified object is equal to the current object.
        /// </summary>
        /// <returns>
        /// true if the specified object  is equal to the current object; otherwise, false.
        /// </returns>
        /// <param name="obj">The object to compare with the current object. </param>
        public override bool Equals(object obj)
        {
            if (obj == null)
                return false;

            if (ReferenceEquals(this, obj))
                return true;

            // Requires the exact same runtime type, so a derived instance never equals a base one.
            if (obj.GetType() != GetType())
                return false;

            return Equals((TrackingSpaceGeometryIdentifier)obj);
        }

        /// <summary>
        /// Serves as the default hash function.
        /// </summary>
        /// <returns>
        /// A hash code for the current object.
        /// </returns>
        public override int GetHashCode()
        {
            return ((((TrackerUri != null) ? TrackerUri.GetHashCode() : 0) * 397) ^
                   ((TrackingSpaceId != null) ? TrackingSpaceId.GetHashCode() : 0)) * 397 ^
                   ((MountingCradle != null) ? MountingCradle.GetHashCode() : 0);
        }
    }
}
