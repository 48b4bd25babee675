// Stand-in for the HockeyApp crash-reporting client (Microsoft.HockeyApp: HockeyClient and its
// extension methods). There is no crash server here: once logging is enabled, errors and unhandled
// exceptions are kept as reports in memory, and SendCrashesAsync sends none of them.
using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using System.Windows;

namespace Microsoft.HockeyApp
{
    public interface IHockeyClient
    {
    }

    public interface IHockeyClientConfigurable
    {
        IHockeyClientConfigurable SetContactInfo(string user, string email);
    }

    public sealed class HockeyClient : IHockeyClient, IHockeyClientConfigurable
    {
        private static readonly HockeyClient Instance = new HockeyClient();

        internal readonly List<string> Reports = new List<string>();

        internal string AppIdentifier;
        internal string ContactUser;
        internal string ContactEmail;
        internal bool LoggingEnabled;

        public static IHockeyClient Current => Instance;

        public IHockeyClientConfigurable SetContactInfo(string user, string email)
        {
            ContactUser = user;
            ContactEmail = email;
            return this;
        }

        internal void AddReport(string message, string methodName, Exception exception)
        {
            if (!LoggingEnabled)
            {
                return;
            }

            lock (Reports)
            {
                Reports.Add($"{message} {methodName} {exception}".Trim());
            }
        }
    }

    public static class HockeyClientWPFExtensions
    {
        public static IHockeyClientConfigurable Configure(this IHockeyClient @this, string appIdentifier)
        {
            var client = (HockeyClient)@this;
            client.AppIdentifier = appIdentifier;
            return client;
        }

        public static void EnableLogging(this IHockeyClient @this)
        {
            ((HockeyClient)@this).LoggingEnabled = true;
        }

        public static void LogError(this IHockeyClient @this, string message, string methodName = null, Exception exception = null)
        {
            ((HockeyClient)@this).AddReport(message, methodName, exception);
        }

        public static void AddDomainUnhandledExceptionHandler(this IHockeyClient @this)
        {
            AppDomain.CurrentDomain.UnhandledException += (sender, e) =>
                ((HockeyClient)@this).AddReport("Unhandled exception", null, e.ExceptionObject as Exception);
        }

        public static void AddDispatcherUnhandledExceptionHandler(this IHockeyClient @this)
        {
            var application = Application.Current;
            if (application != null)
            {
                application.DispatcherUnhandledException += (sender, e) =>
                    ((HockeyClient)@this).AddReport("Unhandled dispatcher exception", null, e.Exception);
            }
        }

        public static void AddUnobservedTaskExceptionHandler(this IHockeyClient @this)
        {
            TaskScheduler.UnobservedTaskException += (sender, e) =>
                ((HockeyClient)@this).AddReport("Unobserved task exception", null, e.Exception);
        }

        /// <summary>
        /// No crash server can be reached, so nothing is sent and the reports stay.
        /// </summary>
        public static Task<bool> SendCrashesAsync(this IHockeyClient @this, bool sendAutomatically = false)
        {
            return Task.FromResult(false);
        }
    }
}
