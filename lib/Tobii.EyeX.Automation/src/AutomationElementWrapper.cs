using System;
using System.Collections;
using System.Linq;
using System.Windows;
using Uia = System.Windows.Automation;

namespace Tobii.EyeX.Automation
{
    /// <summary>
    /// An element of the UI Automation tree. Calls on an element whose UI has gone away throw
    /// ElementNotAvailableException.
    /// </summary>
    public class AutomationElementWrapper
    {
        public static readonly AutomationProperty AutomationIdProperty = new AutomationProperty(Uia.AutomationElement.AutomationIdProperty);
        public static readonly AutomationProperty BoundingRectangleProperty = new AutomationProperty(Uia.AutomationElement.BoundingRectangleProperty);
        public static readonly AutomationProperty ClassNameProperty = new AutomationProperty(Uia.AutomationElement.ClassNameProperty);
        public static readonly AutomationProperty ControlTypeProperty = new AutomationProperty(Uia.AutomationElement.ControlTypeProperty);
        public static readonly AutomationProperty IsEnabledProperty = new AutomationProperty(Uia.AutomationElement.IsEnabledProperty);
        public static readonly AutomationProperty IsKeyboardFocusableProperty = new AutomationProperty(Uia.AutomationElement.IsKeyboardFocusableProperty);
        public static readonly AutomationProperty IsOffscreenProperty = new AutomationProperty(Uia.AutomationElement.IsOffscreenProperty);
        public static readonly AutomationProperty NativeWindowHandleProperty = new AutomationProperty(Uia.AutomationElement.NativeWindowHandleProperty);

        internal AutomationElementWrapper(Uia.AutomationElement element)
        {
            Element = element;
        }

        internal Uia.AutomationElement Element { get; }

        /// <summary>
        /// The properties read from the live element.
        /// </summary>
        public Information Current => new Information(Element, true);

        /// <summary>
        /// The properties a cache request read when the element was found.
        /// </summary>
        public Information Cached => new Information(Element, false);

        public static AutomationElementWrapper FocusedElementWrapper => Wrap(Call(() => Uia.AutomationElement.FocusedElement));

        /// <summary>
        /// The element of a window, with the properties the default cache request reads.
        /// </summary>
        public static AutomationElementWrapper FromHandle(IntPtr windowHandle) => Wrap(Call(() => Uia.AutomationElement.FromHandle(windowHandle)));

        /// <summary>
        /// The element of a window, reading nothing in advance.
        /// </summary>
        public static AutomationElementWrapper FromHandleWithoutCache(IntPtr windowHandle)
        {
            using (new Uia.CacheRequest { AutomationElementMode = Uia.AutomationElementMode.Full, TreeFilter = Uia.Automation.RawViewCondition }.Activate())
            {
                return FromHandle(windowHandle);
            }
        }

        public static AutomationElementWrapper FromPoint(Point point) => Wrap(Call(() => Uia.AutomationElement.FromPoint(point)));

        public AutomationElementWrapper FindFirst(TreeScope scope, Condition condition) =>
            Wrap(Call(() => Element.FindFirst((Uia.TreeScope)scope, condition.Native)));

        public AutomationElementWrapper FindFirst(TreeScope scope, Condition condition, CacheRequest cacheRequest)
        {
            using (cacheRequest.Native.Activate())
            {
                return FindFirst(scope, condition);
            }
        }

        public IEnumerable FindAll(TreeScope scope, Condition condition) =>
            Call(() => Element.FindAll((Uia.TreeScope)scope, condition.Native)).Cast<Uia.AutomationElement>().Select(Wrap).ToList();

        public IEnumerable FindAllWithCaching(TreeScope scope, Condition condition, CacheRequest cacheRequest)
        {
            using (cacheRequest.Native.Activate())
            {
                return FindAll(scope, condition);
            }
        }

        public AutomationElementWrapper GetUpdatedCache(CacheRequest cacheRequest) => Wrap(Call(() => Element.GetUpdatedCache(cacheRequest.Native)));

        public int[] GetRuntimeId() => Call(() => Element.GetRuntimeId());

        public void SetFocus() => Call(() => { Element.SetFocus(); return true; });

        /// <summary>
        /// The pattern's wrapper, for the patterns this library wraps.
        /// </summary>
        public bool TryGetCurrentPattern(AutomationPattern pattern, out object patternObject)
        {
            patternObject = null;
            object nativePattern = null;
            if (!Call(() => Element.TryGetCurrentPattern(pattern.Native, out nativePattern)))
            {
                return false;
            }

            patternObject = pattern.Wrap(nativePattern);
            return patternObject != null;
        }

        /// <summary>
        /// The pattern's wrapper, read from the cached element (cached) or the live one.
        /// </summary>
        public bool TryGetPattern<T>(AutomationPattern pattern, bool cached, out T patternObject) where T : class
        {
            patternObject = null;
            object nativePattern = null;
            if (!Call(() => cached
                    ? Element.TryGetCachedPattern(pattern.Native, out nativePattern)
                    : Element.TryGetCurrentPattern(pattern.Native, out nativePattern)))
            {
                return false;
            }

            patternObject = pattern.Wrap(nativePattern) as T;
            return patternObject != null;
        }

        public override bool Equals(object obj) => obj is AutomationElementWrapper other && Element.Equals(other.Element);

        public override int GetHashCode() => Element.GetHashCode();

        internal static AutomationElementWrapper Wrap(Uia.AutomationElement element) => element == null ? null : new AutomationElementWrapper(element);

        internal static T Call<T>(Func<T> call)
        {
            try
            {
                return call();
            }
            catch (Uia.ElementNotAvailableException e)
            {
                throw new ElementNotAvailableException(e);
            }
        }

        /// <summary>
        /// The properties of an element, live or cached.
        /// </summary>
        public struct Information
        {
            private readonly Uia.AutomationElement _element;
            private readonly bool _current;

            internal Information(Uia.AutomationElement element, bool current)
            {
                _element = element;
                _current = current;
            }

            private Uia.AutomationElement.AutomationElementInformation Read()
            {
                var element = _element;
                var current = _current;
                return Call(() => current ? element.Current : element.Cached);
            }

            public string AutomationId => Read().AutomationId;
            public Rect BoundingRectangle => Read().BoundingRectangle;
            public string ClassName => Read().ClassName;
            public Uia.ControlType ControlType => Read().ControlType;
            public bool HasKeyboardFocus => Read().HasKeyboardFocus;
            public bool IsEnabled => Read().IsEnabled;
            public bool IsKeyboardFocusable => Read().IsKeyboardFocusable;
            public bool IsOffscreen => Read().IsOffscreen;
            public string Name => Read().Name;
            public int NativeWindowHandle => Read().NativeWindowHandle;
            public int ProcessId => Read().ProcessId;
        }
    }

    /// <summary>
    /// The element's UI is no longer there.
    /// </summary>
    public class ElementNotAvailableException : Exception
    {
        public ElementNotAvailableException(Exception innerException)
            : base(innerException.Message, innerException)
        {
        }
    }
}
