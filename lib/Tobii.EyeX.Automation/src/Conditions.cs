using System.Linq;
using Uia = System.Windows.Automation;

namespace Tobii.EyeX.Automation
{
    /// <summary>
    /// Which elements a search visits, relative to the element it starts from.
    /// </summary>
    public enum TreeScope
    {
        Element = Uia.TreeScope.Element,
        Children = Uia.TreeScope.Children,
        Descendants = Uia.TreeScope.Descendants,
        Subtree = Uia.TreeScope.Subtree,
        Parent = Uia.TreeScope.Parent,
        Ancestors = Uia.TreeScope.Ancestors
    }

    /// <summary>
    /// A property of an automation element, for conditions and cache requests.
    /// </summary>
    public sealed class AutomationProperty
    {
        internal AutomationProperty(Uia.AutomationProperty native)
        {
            Native = native;
        }

        internal Uia.AutomationProperty Native { get; }
    }

    /// <summary>
    /// What a search matches.
    /// </summary>
    public abstract class Condition
    {
        public static readonly Condition TrueCondition = new NativeCondition(Uia.Condition.TrueCondition);

        internal abstract Uia.Condition Native { get; }

        private sealed class NativeCondition : Condition
        {
            private readonly Uia.Condition _native;

            public NativeCondition(Uia.Condition native)
            {
                _native = native;
            }

            internal override Uia.Condition Native => _native;
        }
    }

    /// <summary>
    /// Matches elements whose property has the value.
    /// </summary>
    public sealed class PropertyCondition : Condition
    {
        private readonly Uia.PropertyCondition _native;

        public PropertyCondition(AutomationProperty property, object value)
        {
            _native = new Uia.PropertyCondition(property.Native, value);
        }

        internal override Uia.Condition Native => _native;
    }

    /// <summary>
    /// Matches elements that all the conditions match.
    /// </summary>
    public sealed class AndCondition : Condition
    {
        private readonly Uia.AndCondition _native;

        public AndCondition(params Condition[] conditions)
        {
            _native = new Uia.AndCondition(conditions.Select(c => c.Native).ToArray());
        }

        internal override Uia.Condition Native => _native;
    }

    /// <summary>
    /// Matches elements that any of the conditions matches.
    /// </summary>
    public sealed class OrCondition : Condition
    {
        private readonly Uia.OrCondition _native;

        public OrCondition(params Condition[] conditions)
        {
            _native = new Uia.OrCondition(conditions.Select(c => c.Native).ToArray());
        }

        internal override Uia.Condition Native => _native;
    }

    /// <summary>
    /// The properties a search reads in one go and keeps on the found elements (Cached).
    /// </summary>
    public sealed class CacheRequest
    {
        internal Uia.CacheRequest Native { get; } = new Uia.CacheRequest();

        public void Add(AutomationProperty property)
        {
            Native.Add(property.Native);
        }
    }

    /// <summary>
    /// The control types the searches compare with.
    /// </summary>
    public static class ControlType
    {
        public static readonly Uia.ControlType Button = Uia.ControlType.Button;
        public static readonly Uia.ControlType CheckBox = Uia.ControlType.CheckBox;
        public static readonly Uia.ControlType DataItem = Uia.ControlType.DataItem;
        public static readonly Uia.ControlType Edit = Uia.ControlType.Edit;
        public static readonly Uia.ControlType Hyperlink = Uia.ControlType.Hyperlink;
        public static readonly Uia.ControlType Image = Uia.ControlType.Image;
        public static readonly Uia.ControlType ListItem = Uia.ControlType.ListItem;
        public static readonly Uia.ControlType MenuItem = Uia.ControlType.MenuItem;
        public static readonly Uia.ControlType RadioButton = Uia.ControlType.RadioButton;
        public static readonly Uia.ControlType TitleBar = Uia.ControlType.TitleBar;
        public static readonly Uia.ControlType Window = Uia.ControlType.Window;
    }
}
