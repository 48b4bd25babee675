namespace Tobii.QuavaRia.Client.Interaction
{
    using System;

    /// <summary>
    /// The interaction region identifier.
    /// </summary>
    public abstract class InteractionRegionIdentifier : IEquatable<InteractionRegionIdentifier>
    {
        /// <summary>
        /// Each subclass reports a single fixed binding kind for its identifiers.
        /// </summary>
        public abstract RegionBindingType BindingType { get; }

        /// <summary>
        /// Indicates whether the current instance is equal to another instance of the same type.
        /// </summary>
        /// <param name="other">
        /// An object to compare with this instance.
        /// </param>
        /// <returns>
        /// true if the current object is equal to the other parameter; otherwise, false.
        /// </returns>
        public abstract bool Equals(InteractionRegionIdentifier other);

        /// <summary>
        /// This overload sends any object to the typed Equals, so hash tables and dictionaries get
        /// the subclass's matching rule.
        /// </summary>
        public override bool Equals(object obj)
        {
            if (obj == null)
            {
                return false;
            }

            // A reference match returns true before the typed comparison runs.
            if ((object)this == obj)
            {
                return true;
            }

            // A non-identifier becomes null through the cast, and the typed overload is then
            // expected to return false.
            return this.Equals(obj as InteractionRegionIdentifier);
        }

        /// <summary>
        /// Returns a hash code for this instance.
        /// </summary>
        /// <returns>
        /// A hash code for this instance, suitable for use in hashing algorithms and data structures like a hash table.
        /// </returns>
        public abstract override int GetHashCode();

        /// <summary>
        /// Subclasses must describe themselves, because this member is abstract.
        /// </summary>
        public abstract override string ToString();
    }
}
