using System;
using System.Globalization;
using System.Windows.Media;

namespace Tobii.QuavaRia.Client.Interaction.Wpf
{
    /// <summary>
    /// Represents the identifier for an interactive WPF control.
    /// </summary>
    public class WindowBoundWpfInteractionRegionIdentifier : InteractionRegionIdentifier
    {
        readonly Visual _visual;

        /// <summary>
        /// Initializes a new instance of the <see cref="WindowBoundWpfInteractionRegionIdentifier"/> class.
        /// </summary>
        /// <param name="visual">The <see cref="Visual"/> to use as region.</param>
        public WindowBoundWpfInteractionRegionIdentifier(Visual visual)
        {
            if (visual == null)
                throw new ArgumentNullException("visual");

            _visual = visual;
        }

        /// <summary>
        /// Gets the underlying WPF Visual object.
        /// </summary>
        public Visual Visual
        {
            get { return _visual; }
        }

        /// <inheritdoc cref="InteractionRegionIdentifier.BindingType"/>
        public override RegionBindingType BindingType
        {
            get { return RegionBindingType.WindowBound; }
        }
        
        /// <inheritdoc cref="InteractionRegionIdentifier.Equals(InteractionRegionIdentifier)"/>
        public override bool Equals(InteractionRegionIdentifier other)
        {
            if (other == null)
                return false;

            if (ReferenceEquals(this, other))
                return true;

            var wpfRegion = other as WindowBoundWpfInteractionRegionIdentifier;

            if (wpfRegion == null)
                return false;

            // Identity rests on the Visual's equality, so two identifiers wrapping the same visual
            // are equal and hash alike.
            return _visual.Equals(wpfRegion._visual);
        }

        /// <inheritdoc cref="InteractionRegionIdentifier.GetHashCode"/>
        public override int GetHashCode()
        {
            // Consistent with Equals: it hashes the same wrapped visual.
            return _visual.GetHashCode();
        }

        /// <inheritdoc cref="InteractionRegionIdentifier.ToString"/>
        public override string ToString()
        {
            // The null branch cannot be reached, because the constructor rejects a null visual.
            return string.Format(CultureInfo.InvariantCulture, "WindowBoundWpfInteractionRegion Visual = {0}",
                _visual != null ? _visual.ToString() : "NULL");
        }
    }
}
