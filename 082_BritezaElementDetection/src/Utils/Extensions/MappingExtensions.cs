using System;
using System.Drawing;
using System.Linq;
using Interop.UIAutomationClient;
using Briteza.ElementDetection.Models.UIAutomation.Mapping;
using CoalesceEventsOptions = Briteza.ElementDetection.Models.UIAutomation.Mapping.CoalesceEventsOptions;
using ConnectionRecoveryBehaviorOptions = Briteza.ElementDetection.Models.UIAutomation.Mapping.ConnectionRecoveryBehaviorOptions;
using PropertyConditionFlags = Briteza.ElementDetection.Models.UIAutomation.Mapping.PropertyConditionFlags;
using TreeScope = Briteza.ElementDetection.Models.UIAutomation.Mapping.TreeScope;

namespace Briteza.ElementDetection.Utils.Extensions
{
    /// <summary>
    /// Mapping extensions.
    /// </summary>
    public static class MappingExtensions
    {
        /// <summary>
        /// Converts a native tree scope to a custom one.
        /// </summary>
        /// <param name="nativeTreeScope">The native tree scope to convert.</param>
        public static TreeScope FromNative(this Interop.UIAutomationClient.TreeScope nativeTreeScope)
        {
            TreeScope? result = null;

            // The loop checks every native enum value, including the zero value None. HasFlag(0)
            // is always true, so None is ORed in as 0 and has no effect.
            var allFlags = Enum.GetValues(typeof(Interop.UIAutomationClient.TreeScope)).Cast<Interop.UIAutomationClient.TreeScope>();
            foreach (var flag in allFlags)
            {
                if (nativeTreeScope.HasFlag(flag))
                {
                    var currentScope = Convert(flag);
                    // The first matched flag sets the result, and each later one is ORed in. This
                    // depends on both enums using the same single-bit layout.
                    result = result == null ? currentScope : result |= currentScope;
                }
            }

            // A null result only happens if the native enum has no values at all; an input of 0
            // still gives None through the zero flag.
            return result ?? TreeScope.None;
        }

        /// <summary>
        /// Converts a tree scope to the native enum.
        /// </summary>
        /// <param name="treeScope">The tree scope to convert.</param>
        public static Interop.UIAutomationClient.TreeScope ToNative(this TreeScope treeScope)
        {
            Interop.UIAutomationClient.TreeScope? result = null;

            // The custom enum is walked the same way as above. Any member that is a combination of
            // other bits, such as Subtree, matches only when all of its bits are set, and it
            // converts to the native combined value.
            var allFlags = Enum.GetValues(typeof(TreeScope)).Cast<TreeScope>();
            foreach (var flag in allFlags)
            {
                if (treeScope.HasFlag(flag))
                {
                    var currentScope = Convert(flag);
                    result = result == null ? currentScope : result |= currentScope;
                }
            }

            return result ?? Interop.UIAutomationClient.TreeScope.TreeScope_None;
        }

        /// <summary>
        /// Converts a native tree scope to a custom one.
        /// </summary>
        /// <param name="nativeTreeScope">The native tree scope to convert.</param>
        public static TreeScope Convert(Interop.UIAutomationClient.TreeScope nativeTreeScope)
        {
            // This maps exactly one named value. A combined value that is not itself an enum
            // member throws, so flag sets must go through FromNative instead.
            switch (nativeTreeScope)
            {
                case Interop.UIAutomationClient.TreeScope.TreeScope_None:
                    return TreeScope.None;
                case Interop.UIAutomationClient.TreeScope.TreeScope_Element:
                    return TreeScope.Element;
                case Interop.UIAutomationClient.TreeScope.TreeScope_Children:
                    return TreeScope.Children;
                case Interop.UIAutomationClient.TreeScope.TreeScope_Descendants:
                    return TreeScope.Descendants;
                case Interop.UIAutomationClient.TreeScope.TreeScope_Parent:
                    return TreeScope.Parent;
                case Interop.UIAutomationClient.TreeScope.TreeScope_Ancestors:
                    return TreeScope.Ancestors;
                case Interop.UIAutomationClient.TreeScope.TreeScope_Subtree:
                    return TreeScope.Subtree;
                default:
                    throw new ArgumentOutOfRangeException(nameof(nativeTreeScope), nativeTreeScope, null);
            }
        }

        /// <summary>
        /// Converts a tree scope to the native enum.
        /// </summary>
        /// <param name="treeScope">The tree scope to convert.</param>
        public static Interop.UIAutomationClient.TreeScope Convert(TreeScope treeScope)
        {
            // This maps exactly one named value. A combined value that is not itself an enum
            // member throws, so flag sets must go through ToNative instead.
            switch (treeScope)
            {
                case TreeScope.None:
                    return Interop.UIAutomationClient.TreeScope.TreeScope_None;
                case TreeScope.Element:
                    return Interop.UIAutomationClient.TreeScope.TreeScope_Element;
                case TreeScope.Children:
                    return Interop.UIAutomationClient.TreeScope.TreeScope_Children;
                case TreeScope.Descendants:
                    return Interop.UIAutomationClient.TreeScope.TreeScope_Descendants;
                case TreeScope.Parent:
                    return Interop.UIAutomationClient.TreeScope.TreeScope_Parent;
                case TreeScope.Ancestors:
                    return Interop.UIAutomationClient.TreeScope.TreeScope_Ancestors;
                case TreeScope.Subtree:
                    return Interop.UIAutomationClient.TreeScope.TreeScope_Subtree;
                default:
                    throw new ArgumentOutOfRangeException(nameof(treeScope), treeScope, null);
            }
        }

        /// <summary>
        /// Converts the native <see cref="IUIAutomationElementArray"/> to a .NET array of <see cref="IUIAutomationElement"/>.
        /// </summary>
        /// <param name="nativeArray">The native <see cref="IUIAutomationElementArray"/>.</param>
        /// <returns></returns>
        public static IUIAutomationElement[] FromNative(this IUIAutomationElementArray nativeArray)
        {
            // A null native array gives an empty array, so callers can enumerate the result
            // without a null check.
            if (nativeArray == null) { return Array.Empty<IUIAutomationElement>(); }

            // Length is read on every loop check; each element is copied into a managed array so
            // later iteration makes no native calls.
            var result = new IUIAutomationElement[nativeArray.Length];
            for (int i = 0; i < nativeArray.Length; i++)
            {
                result[i] = nativeArray.GetElement(i);
            }

            return result;
        }

        /// <summary>
        /// Converts the native enum to an interpretable enum.
        /// </summary>
        /// <param name="nativeCoalesceEventsOptions">The native enum.</param>
        /// <returns></returns>
        /// <exception cref="ArgumentOutOfRangeException"></exception>
        public static CoalesceEventsOptions FromNative(this Interop.UIAutomationClient.CoalesceEventsOptions nativeCoalesceEventsOptions)
        {
            // Only the two named values are mapped; any other value throws.
            switch (nativeCoalesceEventsOptions)
            {
                case Interop.UIAutomationClient.CoalesceEventsOptions.CoalesceEventsOptions_Disabled:
                    return CoalesceEventsOptions.Disabled;

                case Interop.UIAutomationClient.CoalesceEventsOptions.CoalesceEventsOptions_Enabled:
                    return CoalesceEventsOptions.Enabled;

                default:
                    throw new ArgumentOutOfRangeException(nameof(nativeCoalesceEventsOptions), nativeCoalesceEventsOptions, null);
            }
        }

        /// <summary>
        /// Converts the enum to a native enum.
        /// </summary>
        /// <param name="coalesceEventsOptions">The interpretable enum.</param>
        /// <returns></returns>
        /// <exception cref="ArgumentOutOfRangeException"></exception>
        public static Interop.UIAutomationClient.CoalesceEventsOptions ToNative(this CoalesceEventsOptions coalesceEventsOptions)
        {
            switch (coalesceEventsOptions)
            {
                case CoalesceEventsOptions.Disabled:
                    return Interop.UIAutomationClient.CoalesceEventsOptions.CoalesceEventsOptions_Disabled;

                case CoalesceEventsOptions.Enabled:
                    return Interop.UIAutomationClient.CoalesceEventsOptions.CoalesceEventsOptions_Enabled;

                default:
                    throw new ArgumentOutOfRangeException(nameof(coalesceEventsOptions), coalesceEventsOptions, null);
            }
        }

        /// <summary>
        /// Converts the native enum to an interpretable enum.
        /// </summary>
        /// <param name="connectionRecoveryBehaviorOptions">The native enum.</param>
        /// <returns></returns>
        /// <exception cref="ArgumentOutOfRangeException"></exception>
        public static ConnectionRecoveryBehaviorOptions FromNative(this Interop.UIAutomationClient.ConnectionRecoveryBehaviorOptions connectionRecoveryBehaviorOptions)
        {
            // Only the two named values are mapped; any other value throws.
            switch (connectionRecoveryBehaviorOptions)
            {
                case Interop.UIAutomationClient.ConnectionRecoveryBehaviorOptions.ConnectionRecoveryBehaviorOptions_Disabled:
                    return ConnectionRecoveryBehaviorOptions.Disabled;

                case Interop.UIAutomationClient.ConnectionRecoveryBehaviorOptions.ConnectionRecoveryBehaviorOptions_Enabled:
                    return ConnectionRecoveryBehaviorOptions.Enabled;

                default:
                    throw new ArgumentOutOfRangeException(nameof(connectionRecoveryBehaviorOptions), connectionRecoveryBehaviorOptions, null);
            }
        }

        /// <summary>
        /// Converts the connection recovery behavior options to a native enum.
        /// </summary>
        /// <param name="connectionRecoveryBehaviorOptions">The connection recovery behavior options to convert.</param>
        /// <returns></returns>
        /// <exception cref="ArgumentOutOfRangeException"></exception>
        public static Interop.UIAutomationClient.ConnectionRecoveryBehaviorOptions ToNative(this ConnectionRecoveryBehaviorOptions connectionRecoveryBehaviorOptions)
        {
            switch (connectionRecoveryBehaviorOptions)
            {
                case ConnectionRecoveryBehaviorOptions.Disabled:
                    return Interop.UIAutomationClient.ConnectionRecoveryBehaviorOptions.ConnectionRecoveryBehaviorOptions_Disabled;

                case ConnectionRecoveryBehaviorOptions.Enabled:
                    return Interop.UIAutomationClient.ConnectionRecoveryBehaviorOptions.ConnectionRecoveryBehaviorOptions_Enabled;

                default:
                    throw new ArgumentOutOfRangeException(nameof(connectionRecoveryBehaviorOptions), connectionRecoveryBehaviorOptions, null);
            }
        }

        /// <summary>
        /// Converts a native PropertyConditionFlags to a custom one.
        /// </summary>
        /// <param name="propertyConditionFlags">The native PropertyConditionFlags to convert.</param>
        public static PropertyConditionFlags FromNative(this Interop.UIAutomationClient.PropertyConditionFlags propertyConditionFlags)
        {
            PropertyConditionFlags? result = null;

            // This works like the TreeScope conversion: the zero member matches every input, and
            // each set bit is mapped and ORed in one flag at a time.
            var allFlags = Enum.GetValues(typeof(Interop.UIAutomationClient.PropertyConditionFlags)).Cast<Interop.UIAutomationClient.PropertyConditionFlags>();
            foreach (var flag in allFlags)
            {
                if (propertyConditionFlags.HasFlag(flag))
                {
                    var currentScope = Convert(flag);
                    result = result == null ? currentScope : result |= currentScope;
                }
            }

            return result ?? PropertyConditionFlags.None;
        }

        /// <summary>
        /// Converts a PropertyConditionFlags a native one.
        /// </summary>
        /// <param name="propertyConditionFlags">The PropertyConditionFlags</param>
        public static Interop.UIAutomationClient.PropertyConditionFlags ToNative(this PropertyConditionFlags propertyConditionFlags)
        {
            Interop.UIAutomationClient.PropertyConditionFlags? result = null;

            // IgnoreCase together with MatchSubstring is not a single case in Convert, so it is
            // handled here one flag at a time.
            var allFlags = Enum.GetValues(typeof(PropertyConditionFlags)).Cast<PropertyConditionFlags>();
            foreach (var flag in allFlags)
            {
                if (propertyConditionFlags.HasFlag(flag))
                {
                    var currentScope = Convert(flag);
                    result = result == null ? currentScope : result |= currentScope;
                }
            }

            return result ?? Interop.UIAutomationClient.PropertyConditionFlags.PropertyConditionFlags_None;
        }

        /// <summary>
        /// Converts a native PropertyConditionFlags to a custom one.
        /// </summary>
        /// <param name="nativePropertyConditionFlags">The native PropertyConditionFlags to convert.</param>
        public static PropertyConditionFlags Convert(Interop.UIAutomationClient.PropertyConditionFlags nativePropertyConditionFlags)
        {
            switch (nativePropertyConditionFlags)
            {
                case Interop.UIAutomationClient.PropertyConditionFlags.PropertyConditionFlags_None:
                    return PropertyConditionFlags.None;
                case Interop.UIAutomationClient.PropertyConditionFlags.PropertyConditionFlags_IgnoreCase:
                    return PropertyConditionFlags.IgnoreCase;
                case Interop.UIAutomationClient.PropertyConditionFlags.PropertyConditionFlags_MatchSubstring:
                    return PropertyConditionFlags.MatchSubstring;
                default:
                    throw new ArgumentOutOfRangeException(nameof(nativePropertyConditionFlags), nativePropertyConditionFlags, null);
            }
        }

        /// <summary>
        /// Converts a PropertyConditionFlags a native one.
        /// </summary>
        /// <param name="propertyConditionFlags">The PropertyConditionFlags</param>
        public static Interop.UIAutomationClient.PropertyConditionFlags Convert(PropertyConditionFlags propertyConditionFlags)
        {
            switch (propertyConditionFlags)
            {
                case PropertyConditionFlags.None:
                    return Interop.UIAutomationClient.PropertyConditionFlags.PropertyConditionFlags_None;
                case PropertyConditionFlags.IgnoreCase:
                    return Interop.UIAutomationClient.PropertyConditionFlags.PropertyConditionFlags_IgnoreCase;
                case PropertyConditionFlags.MatchSubstring:
                    return Interop.UIAutomationClient.PropertyConditionFlags.PropertyConditionFlags_MatchSubstring;
                default:
                    throw new ArgumentOutOfRangeException(nameof(propertyConditionFlags), propertyConditionFlags, null);
            }
        }

        /// <summary>
        /// Converts a native rect to a simple <see cref="Rectangle"/>.
        /// </summary>
        /// <param name="nativeRect">The native rect.</param>
        public static Rectangle FromNative(this tagRECT nativeRect)
        {
            // RECT stores edges, while Rectangle stores size. For example, left 10, top 20, right
            // 110, bottom 70 gives width 100 and height 50.
            return new Rectangle(nativeRect.left, nativeRect.top, nativeRect.right - nativeRect.left, nativeRect.bottom - nativeRect.top);
        }

        /// <summary>
        /// Converts a simple <see cref="Rectangle"/> to a native rect.
        /// </summary>
        /// <param name="rectangle">The rectangle to convert.</param>
        public static tagRECT ToNative(this Rectangle rectangle)
        {
            // Right and Bottom are computed as X+Width and Y+Height, which exactly reverses the
            // conversion above.
            return new tagRECT { left = rectangle.Left, top = rectangle.Top, right = rectangle.Right, bottom = rectangle.Bottom };
        }

        /// <summary>
        /// Converts a native point to a simple <see cref="Point"/>.
        /// </summary>
        /// <param name="nativePoint">The native point.</param>
        public static Point FromNative(this tagPOINT nativePoint)
        {
            return new Point(nativePoint.x, nativePoint.y);
        }

        /// <summary>
        /// Converts a simple <see cref="Point"/> to a native point.
        /// </summary>
        /// <param name="point">The point to convert.</param>
        public static tagPOINT ToNative(this Point point)
        {
            return new tagPOINT { x = point.X, y = point.Y };
        }
    }
}
