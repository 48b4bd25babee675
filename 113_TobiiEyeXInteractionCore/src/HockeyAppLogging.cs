/*
 * Extension methods on IHockeyClient that cast it to its internal interface to set the client up,
 * open feedback threads and report crashes. A static switch turned on by EnableLogging gates both
 * LogException and SendCrashesAsync, so until it is called every exception is dropped and no crash
 * is sent. The three handler-registration methods route WPF dispatcher, AppDomain and unobserved
 * task exceptions into LogException, which marks each exception so it is handed on only once.
 */
using System;

using System.Linq;
using System.Management;
using System.Security.Cryptography;
using System.Text;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Media.Animation;
using HockeyApp;
using HockeyApp.Internal;

namespace Tobii.EyeX.Interaction.Core
{
    public static class HockeyAppLogging
    {
        /// <summary>
        /// Cached result of AppIdHash, filled on first read.
        /// </summary>
        private static string _appIdHash;
        /// <summary>
        /// Shared by all clients; nothing here sets it back to false.
        /// </summary>
        private static bool _loggingEnabled;

        internal static IHockeyClientInternal AsInternal(this IHockeyClient @this)
        {
            // Throws InvalidCastException if the client does not implement the internal interface.
            return (IHockeyClientInternal)@this;
        }

        public static IHockeyClientConfigurable Init(this IHockeyClient @this, string identifier, string appPackageName)
        {
            @this.AsInternal().AppIdentifier = identifier;
            @this.AsInternal().PlatformHelper = new HockeyPlatformHelper(appPackageName);

            return (IHockeyClientConfigurable)@this;
        }

        public static void EnableLogging(this IHockeyClient @this)
        {
            _loggingEnabled = true;
        }

        public static void AddWpfHandler(this IHockeyClient @this, Application application)
        {
            application.DispatcherUnhandledException += (sender, e) => @this.LogException(e.Exception);            
        }

        public static void AddDomainUnhandledExceptionHandler(this IHockeyClient @this)
        {
            AppDomain.CurrentDomain.UnhandledException += (sender, e) => @this.LogException((Exception)e.ExceptionObject);
        }

        public static void AddUnobservedTaskExceptionHandler(this IHockeyClient @this)
        {
            TaskScheduler.UnobservedTaskException += (sender, e) => @this.LogException(e.Exception);
        }

        public static void LogException(this IHockeyClient @this, Exception ex)
        {
            if (!_loggingEnabled)
            {
                return;
            }
            // An exception seen by two handlers, such as the dispatcher and the AppDomain handler,
            // is reported once because the first call leaves this mark.
            if (ex.Data.Contains("HandledByHockey"))
            {
                return;
            }

            ex.Data["HandledByHockey"] = true;
            HockeyClient.Current.AsInternal().HandleException(ex);
        }

        public static IFeedbackThread CreateFeedbackThread(this IHockeyClient @this)
        {
            return @this.AsInternal().CreateNewFeedbackThread();
        }

        public static async Task<IFeedbackThread> OpenFeedbackThreadAsync(this IHockeyClient @this, string feedbackToken)
        {
            return await @this.AsInternal().OpenFeedbackThreadAsync(feedbackToken);
        }

        public static async Task<bool> SendCrashesAsync(this IHockeyClient @this, bool sendAutomatically = false)
        {
            if (!_loggingEnabled)
            {
                return false;
            }
            @this.AsInternal().CheckForInitialization();
            // Automatic mode skips the availability check and sends and deletes stored crashes
            // directly.
            if (sendAutomatically)
            {
                return await @this.AsInternal().SendCrashesAndDeleteAfterwardsAsync().ConfigureAwait(false);
            }

            if (await @this.AsInternal().AnyCrashesAvailableAsync())
            {
                return await @this.AsInternal().SendCrashesAndDeleteAfterwardsAsync().ConfigureAwait(false);
            }

            return false;
        }

        public static string AppIdHash
        {
            get
            {
                // Computed once; a later change to AppIdentifier does not change the cached hash.
                return _appIdHash ?? (_appIdHash = GetMD5Hash(HockeyClient.Current.AsInternal().AppIdentifier));
            }
        }

        internal static string GetMD5Hash(string sourceString)
        {
            if (String.IsNullOrEmpty(sourceString))
            {
                return String.Empty;
            }

            var md5 = new MD5CryptoServiceProvider();
            // Encoding.Default is the system ANSI code page, so non-ASCII identifiers can hash
            // differently on machines with different code pages.
            byte[] bytes = Encoding.Default.GetBytes(sourceString);

            // The 16 hash bytes become uppercase hex pairs joined by hyphens, 32 hex digits plus
            // 15 hyphens, 47 characters in all.
            return BitConverter.ToString(md5.ComputeHash(bytes));
        }
    }
}
