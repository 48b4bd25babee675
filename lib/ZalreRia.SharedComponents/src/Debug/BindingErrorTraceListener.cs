namespace ZalreRia.SharedComponents.Debug
{
    using System;
    using System.Diagnostics;
    using System.Text;

    /// <summary>
    /// Passes WPF data-binding errors and warnings, one message each, to a log method.
    /// </summary>
    public class BindingErrorTraceListener : TraceListener
    {
        private readonly Action<string, Exception> _log;
        private readonly StringBuilder _message = new StringBuilder();

        private BindingErrorTraceListener(Action<string, Exception> log)
        {
            _log = log;
        }

        public static void SetTrace(Action<string, Exception> log)
        {
            var source = System.Diagnostics.PresentationTraceSources.DataBindingSource;
            source.Listeners.Add(new BindingErrorTraceListener(log));
            source.Switch.Level = SourceLevels.Warning;
        }

        public override void Write(string message)
        {
            _message.Append(message);
        }

        public override void WriteLine(string message)
        {
            _message.Append(message);
            _log(_message.ToString(), null);
            _message.Clear();
        }
    }
}
