using System;
using Uia = System.Windows.Automation;

namespace Tobii.EyeX.Automation
{
    /// <summary>
    /// A control pattern an element may support, and how its object is wrapped.
    /// </summary>
    public sealed class AutomationPattern
    {
        private readonly Func<object, object> _wrap;

        internal AutomationPattern(Uia.AutomationPattern native, Func<object, object> wrap)
        {
            Native = native;
            _wrap = wrap;
        }

        internal Uia.AutomationPattern Native { get; }

        internal object Wrap(object nativePattern) => _wrap(nativePattern);
    }

    /// <summary>
    /// Invokes a control, as a click on a button does.
    /// </summary>
    public sealed class InvokePattern
    {
        public static readonly AutomationPattern Pattern =
            new AutomationPattern(Uia.InvokePattern.Pattern, native => new InvokePattern((Uia.InvokePattern)native));

        private readonly Uia.InvokePattern _native;

        private InvokePattern(Uia.InvokePattern native)
        {
            _native = native;
        }

        public void Invoke() => AutomationElementWrapper.Call(() => { _native.Invoke(); return true; });
    }

    /// <summary>
    /// Text content of an element; the searches only ask whether an element has it.
    /// </summary>
    public sealed class TextPattern
    {
        public static readonly AutomationPattern Pattern =
            new AutomationPattern(Uia.TextPattern.Pattern, native => new TextPattern());

        private TextPattern()
        {
        }
    }
}
