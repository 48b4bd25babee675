#region

using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;

#endregion


namespace Tobii.EyeX.Interaction.UI.Common.Controls
{
    /// <summary>
    /// A panel that positions its child elements normalized to its size.
    /// </summary>
    /// <example>
    /// This example shows a <see cref="NormalizedCanvas"/> with a single
    /// button child. Some attached properties are set on the button to
    /// position it at 50% (0.5) of the canvas width and 2/3 (0.6666) of
    /// the canvas height.
    ///
    /// <code language="xaml">
    /// <![CDATA[
    /// <Common:NormalizedCanvas xmlns="http://schemas.microsoft.com/winfx/2006/xaml/presentation"
    ///                          xmlns:x="http://schemas.microsoft.com/winfx/2006/xaml"
    ///                          xmlns:Common="clr-namespace:Tobii.EyeX.Interaction.UI.Common.Controls;assembly=Tobii.EyeX.Interaction.UI.Common"
    ///                          Width="1024" Height="768">
    ///    <Button Common:NormalizedCanvas.Left="0.5" Common:NormalizedCanvas.Bottom="0.66666">Example</Button>
    /// </Common:NormalizedCanvas>
    /// ]]>
    /// </code>
    /// </example>
    /// <seealso cref="Canvas"/>
    public class NormalizedCanvas : Panel
    {
        /// <summary>
        /// Represents the Left canvas attached property.
        /// </summary>
        /// <seealso cref="GetLeft"/>
        /// <seealso cref="SetLeft"/>
        public static readonly DependencyProperty LeftProperty =
            DependencyProperty.RegisterAttached("Left",
                typeof(double),
                typeof(NormalizedCanvas),
                new FrameworkPropertyMetadata(double.NaN, OnPositioningChanged),
                IsDoubleFiniteOrNan);


        /// <summary>
        /// Represents the Top canvas attached property.
        /// </summary>
        /// <seealso cref="GetTop"/>
        /// <seealso cref="SetTop"/>
        public static readonly DependencyProperty TopProperty =
            DependencyProperty.RegisterAttached("Top",
                typeof(double),
                typeof(NormalizedCanvas),
                new FrameworkPropertyMetadata(double.NaN, OnPositioningChanged),
                IsDoubleFiniteOrNan);


        /// <summary>
        /// Represents the Right canvas attached property.
        /// </summary>
        /// <seealso cref="GetRight"/>
        /// <seealso cref="SetRight"/>
        public static readonly DependencyProperty RightProperty =
            DependencyProperty.RegisterAttached("Right",
                typeof(double),
                typeof(NormalizedCanvas),
                new FrameworkPropertyMetadata(double.NaN, OnPositioningChanged),
                IsDoubleFiniteOrNan);


        /// <summary>
        /// Represents the Bottom canvas attached property.
        /// </summary>
        /// <seealso cref="GetBottom"/>
        /// <seealso cref="SetBottom"/>
        public static readonly DependencyProperty BottomProperty =
            DependencyProperty.RegisterAttached("Bottom",
                typeof(double),
                typeof(NormalizedCanvas),
                new FrameworkPropertyMetadata(double.NaN, OnPositioningChanged),
                IsDoubleFiniteOrNan);


        /// <summary>
        /// Validation callback for all four attached properties. It rejects positive and negative
        /// infinity but accepts NaN, because NaN is the default that means "not set".
        /// </summary>
        private static bool IsDoubleFiniteOrNan(object value)
        {
            return !double.IsInfinity((double)value); // NaN is ok
        }
        

        /// <summary>
        /// Initializes a new instance of the <see cref="NormalizedCanvas"/> class.
        /// </summary>
        [System.Runtime.TargetedPatchingOptOut("Performance critical to inline this type of method across NGen image boundaries")]
        public NormalizedCanvas()
        {
        }


        /// <summary>
        /// Gets the normalized distance between an element's left side and its parent's width
        /// from the specified object. This is a canvas attached property.
        /// </summary>
        /// <param name="element">The element from which the x-coordinate of the attached
        /// property is read.</param>
        /// <returns>The Left measurement.</returns>
        /// <exception cref="ArgumentNullException">The <paramref name="element"/> <see cref="UIElement"/> is a null reference.</exception>
        /// <seealso cref="SetLeft"/>
        [AttachedPropertyBrowsableForChildren]
        [System.ComponentModel.TypeConverter(typeof(LengthConverter))]
        public static double GetLeft(UIElement element)
        {
            // The same null check guards every attached-property getter and setter.
            if (element == null)
            {
                throw new ArgumentNullException("element");
            }
            return (double)element.GetValue(LeftProperty);
        }


        /// <summary>
        /// Sets the value of the left attached property for a specified <see cref="UIElement"/>.
        /// This is a canvas attached property.
        /// </summary>
        /// <param name="element">The target element to set the value for.</param>
        /// <param name="length">The Left measurement.</param>
        /// <exception cref="ArgumentNullException">The <paramref name="element"/> <see cref="UIElement"/> is a null reference.</exception>
        /// <seealso cref="GetLeft"/>
        public static void SetLeft(UIElement element, double length)
        {
            if (element == null)
            {
                throw new ArgumentNullException("element");
            }
            element.SetValue(LeftProperty, length);
        }


        /// <summary>
        /// Gets the normalized distance between an element's top side and its parent's height
        /// from the specified object. This is a canvas attached property.
        /// </summary>
        /// <param name="element">The element from which the y-coordinate of the attached
        /// property is read.</param>
        /// <returns>The Top measurement.</returns>
        /// <exception cref="ArgumentNullException">The <paramref name="element"/> <see cref="UIElement"/> is a null reference.</exception>
        /// <seealso cref="SetTop"/>
        [AttachedPropertyBrowsableForChildren]
        [System.ComponentModel.TypeConverter(typeof(LengthConverter))]
        public static double GetTop(UIElement element)
        {
            if (element == null)
            {
                throw new ArgumentNullException("element");
            }
            return (double)element.GetValue(TopProperty);
        }


        /// <summary>
        /// Sets the value of the top attached property for a specified <see cref="UIElement"/>.
        /// This is a canvas attached property.
        /// </summary>
        /// <param name="element">The target element to set the value for.</param>
        /// <param name="length">The normalized Top measurement.</param>
        /// <exception cref="ArgumentNullException">The <paramref name="element"/> <see cref="UIElement"/> is a null reference.</exception>
        /// <seealso cref="GetTop"/>
        public static void SetTop(UIElement element, double length)
        {
            if (element == null)
            {
                throw new ArgumentNullException("element");
            }
            element.SetValue(TopProperty, length);
        }


        /// <summary>
        /// Gets the normalized distance between an element's right side and its parent's width
        /// from the specified object. This is a canvas attached property.
        /// </summary>
        /// <param name="element">The element from which the x-coordinate of the attached
        /// property is read.</param>
        /// <returns>The Right measurement.</returns>
        /// <exception cref="ArgumentNullException">The <paramref name="element"/> <see cref="UIElement"/> is a null reference.</exception>
        /// <seealso cref="SetRight"/>
        [AttachedPropertyBrowsableForChildren]
        [System.ComponentModel.TypeConverter(typeof(LengthConverter))]
        public static double GetRight(UIElement element)
        {
            if (element == null)
            {
                throw new ArgumentNullException("element");
            }
            return (double)element.GetValue(RightProperty);
        }


        /// <summary>
        /// Sets the value of the right attached property for a specified <see cref="UIElement"/>.
        /// This is a canvas attached property.
        /// </summary>
        /// <param name="element">The target element to set the value for.</param>
        /// <param name="length">The Right measurement.</param>
        /// <exception cref="ArgumentNullException">The <paramref name="element"/> <see cref="UIElement"/> is a null reference.</exception>
        /// <seealso cref="GetRight"/>
        public static void SetRight(UIElement element, double length)
        {
            if (element == null)
            {
                throw new ArgumentNullException("element");
            }
            element.SetValue(RightProperty, length);
        }


        /// <summary>
        /// Gets the normalized distance between an element's bottom side and its parent's height
        /// from the specified object. This is a canvas attached property.
        /// </summary>
        /// <param name="element">The element from which the y-coordinate of the attached
        /// property is read.</param>
        /// <returns>The Bottom measurement.</returns>
        /// <exception cref="ArgumentNullException">The <paramref name="element"/> <see cref="UIElement"/> is a null reference.</exception>
        /// <seealso cref="SetBottom"/>
        [AttachedPropertyBrowsableForChildren]
        [System.ComponentModel.TypeConverter(typeof(LengthConverter))]
        public static double GetBottom(UIElement element)
        {
            if (element == null)
            {
                throw new ArgumentNullException("element");
            }
            return (double)element.GetValue(BottomProperty);
        }


        /// <summary>
        /// Sets the value of the bottom attached property for a specified <see cref="UIElement"/>.
        /// This is a canvas attached property.
        /// </summary>
        /// <param name="element">The target element to set the value for.</param>
        /// <param name="length">The Bottom measurement.</param>
        /// <exception cref="ArgumentNullException">The <paramref name="element"/> <see cref="UIElement"/> is a null reference.</exception>
        /// <seealso cref="GetBottom"/>
        public static void SetBottom(UIElement element, double length)
        {
            if (element == null)
            {
                throw new ArgumentNullException("element");
            }
            element.SetValue(BottomProperty, length);
        }
        
        /// <summary>
        /// Measures every child element with unlimited space.
        /// </summary>
        /// <param name="availableSize">The available size that was given by the parent.
        /// It is not used; children are measured with infinite size.
        /// </param>
        /// <returns>
        /// An empty size; the canvas requests no space of its own.
        /// </returns>
        protected override Size MeasureOverride(Size availableSize)
        {
            // Children are measured with unlimited space so that DesiredSize is their natural
            // size. Arrange later relies on that size for Right and Bottom.
            Size childConstraint = new Size(double.PositiveInfinity, double.PositiveInfinity);
            
            foreach (UIElement child in InternalChildren)
            {
                if (child != null)
                {
                    child.Measure(childConstraint);
                }
            }
            // The panel requests no size of its own, so it takes its size only from an explicit
            // Width and Height or from its parent's layout.
            return default(Size);
        }


        /// <summary>
        /// When overridden in a derived class, positions child elements and
        /// determines a size for a <see cref="T:NormalizedCanvas"/> derived class.
        /// </summary>
        /// <param name="finalSize">
        /// The final area within the parent that this object should use to
        /// arrange itself and its children.
        /// </param>
        /// <returns>
        /// The actual size that is required after arranging elements.
        /// </returns>
        protected override Size ArrangeOverride(Size finalSize)
        {
            foreach (UIElement element in InternalChildren)
            {
                if (element != null)
                {
                    double x = 0, y = 0;
                    double left = GetLeft(element);
                    // Left takes precedence over Right when both are set; Right is only read while
                    // Left is NaN. With neither set, the child stays at x = 0.
                    if (!double.IsNaN(left))
                    {
                        // Left is a fraction of the panel width, not a pixel offset. Example: 0.5
                        // on a 1024-wide panel gives x = 512. Values outside 0..1 place the child
                        // outside the panel.
                        x = left * finalSize.Width;
                    }
                    else
                    {
                        double right = GetRight(element);
                        if (!double.IsNaN(right))
                        {
                            // Right is measured from the right edge, so the child's own width is
                            // subtracted to keep its right side at that fraction. Example: width
                            // 1000, child 200 wide, Right 0.1 gives x = 1000 - 200 - 100 = 700.
                            x = finalSize.Width - element.DesiredSize.Width - right * finalSize.Width;
                        }
                    }

                    double top = GetTop(element);
                    // Top takes precedence over Bottom in the same way, and y stays 0 when both
                    // are NaN.
                    if (!double.IsNaN(top))
                    {
                        y = top * finalSize.Height;
                    }
                    else
                    {
                        double bottom = GetBottom(element);
                        if (!double.IsNaN(bottom))
                        {
                            // Bottom works like Right: with height 768, a child 100 high and
                            // Bottom 0.5, y = 768 - 100 - 384 = 284, so the child's bottom edge
                            // sits at the middle of the panel.
                            y = finalSize.Height - element.DesiredSize.Height - bottom * finalSize.Height;
                        }
                    }

                    // The child always gets exactly its measured size; it is never stretched or
                    // shrunk to fit the panel.
                    element.Arrange(new Rect(new Point(x, y), element.DesiredSize));
                }
            }

            // The panel claims the whole size it is given, because child positions are fractions
            // of that size.
            return finalSize;
        }
        

        /// <summary>
        /// Returns geometry for a clipping mask. The mask applies if the layout system
        /// attempts to arrange an element that is larger than the available display space.
        /// </summary>
        /// <param name="layoutSlotSize">The size of the part of the element that does visual presentation.</param>
        /// <returns>
        /// The clipping geometry.
        /// </returns>
        protected override Geometry GetLayoutClip(Size layoutSlotSize)
        {
            // Children placed beyond the panel remain visible unless ClipToBounds is set.
            if (!ClipToBounds)
            {
                return null;
            }
            // The clip is the panel's own rendered bounds, not the layout slot passed in.
            return new RectangleGeometry(new Rect(RenderSize));
        }
        

        /// <summary>
        /// Positions depend only on arrangement, so a change re-runs arrange and not measure.
        /// Elements that are not direct visual children of a NormalizedCanvas are ignored.
        /// </summary>
        private static void OnPositioningChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            UIElement element = d as UIElement;
            if (element == null)
            {
                return;
            }

            // The visual parent is used because that is the panel which arranges this element; any
            // other ancestor is not affected.
            NormalizedCanvas panel = VisualTreeHelper.GetParent(element) as NormalizedCanvas;
            if (panel == null)
            {
                return;
            }

            panel.InvalidateArrange();
        }
    }
}
