namespace Tobii.QuavaRia.Client.Interaction
{
    using System;
    using System.Globalization;
    using System.Windows;

    /// <summary>
    /// The screen bound interaction region identifier.
    /// </summary>
    public class ScreenBoundInteractionRegionIdentifier : InteractionRegionIdentifier
    {
        /// <summary>
        /// The point for this interaction region, or null if a bounding rectangle is to be used instead.
        /// </summary>
        private Point? _point;

        /// <summary>
        /// The bounding rectangle for this interaction region, or null if a point is to be used instead.
        /// </summary>
        private Rect? _rect;

        /// <summary>
        /// Either value may be null. When both are null, this identifier equals no other instance,
        /// only itself.
        /// </summary>
        public ScreenBoundInteractionRegionIdentifier(Point? point, Rect? rect)
        {
            this._point = point;
            this._rect = rect;
        }

        public ScreenBoundInteractionRegionIdentifier(Point point)
            : this(point, null)
        {
        }

        public ScreenBoundInteractionRegionIdentifier(Rect rect)
            : this(null, rect)
        {
        }


        /// <summary>
        /// Point or Region must be set later, or Equals will only match this same instance.
        /// </summary>
        public ScreenBoundInteractionRegionIdentifier()
            : this(null, null)
        {
        }

        /// <summary>
        /// Gets a value indicting how a particular region should bind to window ids when given to Stream Engine.
        /// </summary>
        public override RegionBindingType BindingType
        {
            get
            {
                // Every identifier of this type binds the same way, whatever its point or
                // rectangle.
                return RegionBindingType.ScreenBound;
            }
        }

        /// <summary>
        /// Indicates whether the current object is equal to another object of the same type.
        /// </summary>
        /// <param name="other">
        /// An object to compare with this object.
        /// </param>
        /// <returns>
        /// true if the current object is equal to the other parameter; otherwise, false.
        /// </returns>
        public override bool Equals(InteractionRegionIdentifier other)
        {
            if (other == null)
            {
                return false;
            }

            // A reference match returns true first, so an identifier with neither value still
            // equals itself.
            if ((object)this == (object)other)
            {
                return true;
            }

            // Identifiers of any other subclass never match, even when their regions overlap.
            if (other is ScreenBoundInteractionRegionIdentifier)
            {
                var o = (ScreenBoundInteractionRegionIdentifier)other;

                // We are really comparing the values of things here, so we'll dispatch the equality comparison
                // to the values.
                if ((o.Point != null && this.Point != null && this.Point.Value == o.Point.Value) ||
                    (o.Region != null && this.Region != null && this.Region.Value == o.Region.Value) ||
                    (o.Point != null && this.Region != null && this.Region.Value.Contains(o.Point.Value)) ||
                    (o.Region != null && this.Point != null && o.Region.Value.Contains(this.Point.Value)))
                {
                    // Matching is not transitive. Two different rectangles that both contain one
                    // point each equal that point's identifier, but they do not equal each other.
                    return true;
                }
            }

            return false;
        }

        /// <summary>
        /// Returns a hash code for this instance.
        /// </summary>
        /// <returns>
        /// A hash code for this instance, suitable for use in hashing algorithms and data structures like a hash table.
        /// </returns>
        public override int GetHashCode()
        {
            // A constant hash is needed because a point matches every rectangle that contains it.
            // Any hash based on values would split identifiers that Equals counts as equal. Every
            // instance therefore lands in the same hash bucket.
            return IntPtr.Zero.ToInt32();
        }

        /// <summary>
        /// Returns a string representation of the interaction region identifier.
        /// </summary>
        /// <returns>
        /// A string representation of the interaction region identifier.
        /// </returns>
        public override string ToString()
        {
            // InvariantCulture keeps the number format the same on every locale. A null Point or
            // Region prints as an empty string.
            return string.Format(CultureInfo.InvariantCulture, "{0} - Point = {1}, Region = {2}", "ScreenBoundInteractionRegionIdentifier", this.Point, this.Region);
        }

        /// <summary>
        /// Gets or sets the bounding rectangle of the screen bound interaction region.
        /// </summary>
        public virtual Rect? Region
        {
            get
            {
                // Region and Point are independent, so an identifier may hold both, and each can
                // produce a match on its own.
                return this._rect;
            }

            set
            {
                // Changing the rectangle changes equality. An identifier that is already a
                // dictionary key can then match different keys.
                this._rect = value;
            }
        }

        /// <summary>
        /// Gets or sets the screen bound lock point for the screen bound interaction region.
        /// </summary>
        public virtual Point? Point
        {
            get
            {
                return this._point;
            }

            set
            {
                // Setting a point lets this identifier match any screen-bound identifier whose
                // rectangle contains it.
                this._point = value;
            }
        }
    }
}
