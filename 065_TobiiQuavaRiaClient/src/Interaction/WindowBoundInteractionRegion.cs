using System;
using System.Windows;
using System.Windows.Media;
using Tobii.QuavaRia.Client.Win32;
using Tobii.QuavaRia.Client.Win32.Win32Types;

namespace Tobii.QuavaRia.Client.Interaction
{
    /// <summary>
    /// An interaction region bound to a native window.
    /// </summary>
    public class WindowBoundInteractionRegion : GenericInteractionRegion<WindowBoundInteractionRegionIdentifier>
    {
        /// <summary>
        /// Creates a window bound interaction region covering the entire window.
        /// </summary>
        /// <param name="nativeHwnd">Window handle</param>
        public WindowBoundInteractionRegion(IntPtr nativeHwnd)
            :
            this(new WindowBoundInteractionRegionIdentifier(nativeHwnd))
        {
        }

        /// <summary>
        /// Creates a window bound interaction region with an additional rect defining the interaction bounds within the window. The rect
        /// is specified in relation to the window's top left corner.
        /// </summary>
        /// <param name="nativeHwnd">Window handle</param>
        /// <param name="innerBounds">Bounds of interaction region relative to the window. Set to Rect.Empty if the entire window should be in same bounds.</param>
        /// <exception cref="ArgumentException">Throws if nativeHwnd == IntPtr.Zero</exception>
        public WindowBoundInteractionRegion(IntPtr nativeHwnd, Rect innerBounds)
            : 
            this(new WindowBoundInteractionRegionIdentifier(nativeHwnd, innerBounds))
        {
        }      
        
        /// <summary>
        /// Creates a WindowBoundInteractionRegion bound to a specific window and with the specified bounds within the window
        /// </summary>
        /// <param name="regionIdentifier">An identifier for this region.</param>
        /// <exception cref="NotSupportedException">Throws if the regionIdentifier has the PointOfInterest property set.</exception>
        public WindowBoundInteractionRegion(WindowBoundInteractionRegionIdentifier regionIdentifier)
            : base(regionIdentifier)
        {
            // Only the internal point-of-interest constructor sets PointOfInterest, so such
            // identifiers serve only as lookup keys and can never back a real region.
            if (regionIdentifier.PointOfInterest.HasValue)
            {
                throw new NotSupportedException("Can not create region using an identifier with point of interest set.");
            }

            // The public identifier constructors already reject a zero handle, so this check only
            // matters for a subclass that overrides NativeHwnd.
            if (!regionIdentifier.InnerBounds.HasValue && regionIdentifier.NativeHwnd == IntPtr.Zero)
            {
                throw new NotSupportedException("Can not create region using an identifier with neither a window handle nor inner bounds set.");
            }
        }

        /// <summary>
        /// This is recomputed on every BoundingGeometry read, so it follows window moves and
        /// resizes without any notification.
        /// </summary>
        private Geometry GetBounds()
        {
            // If no window has been set then the entire region is assumed to be within its inner bounds. Calculate the geometry based on inner bounds only.
            if (RegionIdentifier.NativeHwnd == IntPtr.Zero)
            {
                // When InnerBounds is absent, GetValueOrDefault yields a zero-sized rect at the
                // origin, so the geometry is empty rather than an exception.
                return new RectangleGeometry(RegionIdentifier.InnerBounds.GetValueOrDefault());
            }

            // If a window has been set then the bounding rect calculation can get complicated. First we get the window's rectangle in native coordinates.
            RECT windowRect = default(RECT);
            // If GetWindowRect fails, windowRect stays all zero and is passed on unchanged; inner
            // bounds are then ignored.
            var hasGotWindowRect = User32.GetWindowRect(RegionIdentifier.NativeHwnd, ref windowRect);
            var boundsRect = windowRect;

            // If there is an inner bounds rect specified this must be shifted to the same native coordinates as the window (it is specified relatively the window's top left corner)
            if (hasGotWindowRect)
            {
                if (RegionIdentifier.InnerBounds.HasValue && !RegionIdentifier.InnerBounds.Value.IsEmpty)
                {
                    var zeroShiftedInnerBounds = RegionIdentifier.InnerBounds.Value;
                    // This converts window-relative bounds to screen coordinates. For example, a
                    // window at (100, 50) with inner bounds (10, 20, 30, 40) gives (110, 70, 30,
                    // 40).
                    zeroShiftedInnerBounds.X += windowRect.left;
                    zeroShiftedInnerBounds.Y += windowRect.top;
                    // The Rect is a nullable's value copy, so shifting it never alters the stored
                    // InnerBounds.
                    boundsRect = new RECT(zeroShiftedInnerBounds);
                }
            }

            // The visible geometry is a portion of the window's porition within boundsRect.
            return RegionUtils.GetVisibleGeometry(RegionIdentifier.NativeHwnd, (Rect)boundsRect);
        }

        /// <summary>
        /// Gets the bounds of the window and geometry through which user interaction is possible.
        /// </summary>
        /// <value>The bounding geometry.</value>
        public override Geometry BoundingGeometry
        {
            get
            {
                return GetBounds();
            }
        }
    }


    /// <summary>
    /// Identifies an interaction region bound to a native window.
    /// </summary>
    public class WindowBoundInteractionRegionIdentifier : InteractionRegionIdentifier
    {
        /// <summary>
        /// PointOfInterest and InnerBounds are mutually exclusive. The point is fixed at
        /// construction, and the InnerBounds setter refuses to run once a point exists.
        /// </summary>
        private readonly Point? _pointOfInterest;
        private Rect? _innerBounds;

        /// <summary>
        /// Constructor for identifier with native window and inner bounds.
        /// </summary>
        public WindowBoundInteractionRegionIdentifier(IntPtr nativeHwnd, Rect innerBounds)
            : this(nativeHwnd)
        {
            // This runs after the chained constructor, so the handle check has already happened.
            // An empty Rect here still counts as having inner bounds.
            _innerBounds = innerBounds;
        }

        /// <summary>
        /// Internal constructor for identifier with native window and a point of interest.
        /// </summary>
        internal WindowBoundInteractionRegionIdentifier(IntPtr nativeHwnd, Point pointOfInterest)
            : this(nativeHwnd)
        {
            _pointOfInterest = pointOfInterest;
        }

        /// <summary>
        /// Constructor for identifier with native window only.
        /// </summary>
        public WindowBoundInteractionRegionIdentifier(IntPtr nativeHwnd)
        {
            // A zero handle is rejected here, so every identifier made through these constructors
            // has a window.
            if (nativeHwnd == IntPtr.Zero)
            {
                throw new ArgumentException("WindowBoundInteractionRegionIdentifiers must have pointer to a window, zero-pointers are not accepted. Use ScreenBoundInteraction if that is what you want.", "nativeHwnd");
            }

            NativeHwnd = nativeHwnd;
        }

        /// <inheritdoc />
        public override RegionBindingType BindingType
        {
            get { return RegionBindingType.WindowBound; }
        }

        /// <summary>
        /// The window handle for the window the interaction region is bound to.
        /// </summary>
        public virtual IntPtr NativeHwnd { get; private set; }

        /// <summary>
        /// The bounds of the region in which the user can interact within the bounds of the window.
        /// </summary>
        public Rect? InnerBounds
        {
            get
            {
                return _innerBounds;
            }
            set
            {
                // Allowing both values would make Equals ambiguous, because it checks InnerBounds
                // before PointOfInterest.
                if (_pointOfInterest.HasValue)
                {
                    throw new NotSupportedException("Can not set InnerBounds on a window-bound region identifier that has a point-of-interest specified.");
                }

                _innerBounds = value;
            }
        }

        /// <summary>
        /// The point of interest, in client window coordinates. An identifier with inner bounds is considered equal to one whose point of interest lies inside those bounds.
        /// </summary>
        internal Point? PointOfInterest
        {
            get
            {
                return _pointOfInterest;
            }
        }

        /// <inheritdoc />
        public override bool Equals(InteractionRegionIdentifier other)
        {
            if (other == null)
            {
                return false;
            }

            if (ReferenceEquals(this, other))
            {
                return true;
            }

            var otherWindowBoundId = other as WindowBoundInteractionRegionIdentifier;
            if (otherWindowBoundId == null)
            {
                return false;
            }

            // Two identifiers can only be equal when they are bound to the same window handle.
            if (!object.Equals(NativeHwnd, otherWindowBoundId.NativeHwnd))
            {
                return false;
            }

            // An identifier that has neither bounds nor a point matches any identifier for the
            // same window. As a result, this relation is not symmetric: the other side may have
            // bounds and still return true.
            if (!_innerBounds.HasValue && !_pointOfInterest.HasValue)
            {
                return true;
            }

            // If one of the regions has innerBounds, check if they contain the other's point of interest
            if (_innerBounds.HasValue)
            {
                if (otherWindowBoundId.PointOfInterest.HasValue)
                {
                    // Bounds are matched only against a point of interest. Two identifiers that
                    // both carry bounds are never equal, even when their rects are the same,
                    // unless they are the same reference.
                    return _innerBounds.Value.Contains(otherWindowBoundId.PointOfInterest.Value);
                }
                return false;
            }
            if (otherWindowBoundId.InnerBounds.HasValue)
            {
                // The only way to reach this line is for this identifier to have a point of
                // interest.
                return otherWindowBoundId.InnerBounds.Value.Contains(_pointOfInterest.Value);
            }

            // This line is reached when this identifier has a point and the other has only a
            // handle, or when both have points. Points are not compared against each other.
            return true;
        }

        /// <inheritdoc />
        public override int GetHashCode()
        {
            // The hash uses only the handle, because Equals treats different bounds and points on
            // one window as possibly equal. ToInt32 can overflow on 64-bit handles that do not
            // fit.
            return NativeHwnd.ToInt32();
        }

        /// <inheritdoc />
        public override string ToString()
        {
            return String.Format(System.Globalization.CultureInfo.InvariantCulture, "WindowBoundInteractionRegion - Hwnd = {0}, InnerBounds = {1}", NativeHwnd, _innerBounds.HasValue ? _innerBounds.ToString() : "N/A");
        }
    }
}
