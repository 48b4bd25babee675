// Stand-in for the App Center SDK's Crashes service (Microsoft.AppCenter.Crashes). With no App
// Center service to send reports to, SentErrorReport is never raised.
using System;

namespace Microsoft.AppCenter.Crashes
{
    public static class Crashes
    {
        public static event EventHandler<SentErrorReportEventArgs> SentErrorReport;
    }

    public class SentErrorReportEventArgs : EventArgs
    {
        public ErrorReport Report { get; set; }
    }

    public class ErrorReport
    {
        public string Id { get; set; }
    }
}
