using Tobii.Interaction.Framework;

namespace Tobii.EyeX.EyeTracking
{
    /// <summary>
    /// Represents an eye tracking capability.
    /// </summary>
    public struct Capability
    {
        /// <summary>
        /// Gets or sets the capability id.
        /// </summary>
        /// <value>The capability id.</value>
        public StreamTypeBits Id { get; set; }

        /// <summary>
        /// Gets or sets the current availability.
        /// </summary>
        /// <value>The current availability.</value>
        public Availability Availability { get; set; }

        /// <summary>
        /// Gets or sets a value indicating whether this <see cref="Capability"/> is enabled.
        /// </summary>
        /// <value><c>true</c> if enabled; otherwise, <c>false</c>.</value>
        public bool Enabled { get; set; }

        /// <summary>
        /// Determines whether the specified Object is equal to the current Object.
        /// </summary>
        /// <param name="obj">The Object to compare with the current Object.</param>
        /// <returns>true if the specified Object is equal to the current Object; otherwise, false.</returns>
        public override bool Equals(object obj)
        {
            // Equality is by value over Id, Availability and Enabled. A non-Capability or null
            // argument gives false.
            return obj is Capability && this == (Capability)obj;
        }

        /// <summary>
        /// Serves as a hash function for a particular type.
        /// </summary>
        /// <returns>A hash code for the current Object.</returns>
        public override int GetHashCode()
        {
            unchecked
            {
                // Mixes the same three fields that == compares, so equal capabilities hash equal.
                // unchecked lets the multiply wrap instead of throwing in checked builds.
                int hash = 17;
                hash = (hash * 31) + Id.GetHashCode();
                hash = (hash * 31) + Availability.GetHashCode();
                hash = (hash * 31) + Enabled.GetHashCode();
                return hash;
            }
        }

        /// <summary>
        /// Indicates whether the values of two specified capabilities are equal.
        /// </summary>
        /// <param name="x">The first capability.</param>
        /// <param name="y">The second capability.</param>
        /// <returns><c>true</c> if id, availability and enabled state are equal; otherwise, <c>false</c>.</returns>
        public static bool operator ==(Capability x, Capability y)
        {
            // All three fields must match. Comparing with default(Capability) therefore tests that
            // all three hold their default values.
            return x.Id == y.Id && x.Availability == y.Availability && x.Enabled == y.Enabled;
        }

        /// <summary>
        /// Indicates whether the values of two specified capabilities are not equal.
        /// </summary>
        /// <param name="x">The first capability..</param>
        /// <param name="y">The second capability.</param>
        /// <returns><c>true</c> if id, availability or enabled state differ; otherwise, <c>false</c>.</returns>
        public static bool operator !=(Capability x, Capability y)
        {
            return !(x == y);
        }
    }
}
