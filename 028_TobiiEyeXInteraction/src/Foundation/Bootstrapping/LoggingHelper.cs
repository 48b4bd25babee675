/*
 * Initializes the logging service and hooks three global sources of unhandled exceptions: the WPF
 * dispatcher, the AppDomain and unobserved tasks. Each handler logs the exception and every nested
 * InnerException as errors, and swallows anything thrown while logging. The handlers only log:
 * they leave DispatcherUnhandledException.Handled unset and never mark task exceptions observed,
 * so the runtime's default outcome still follows.
 */
using System;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Threading;
using Tobii.Experience.Logging.Abstractions;

namespace Tobii.EyeX.Interaction.Foundation.Bootstrapping
{
    static class LoggingHelper
    {
        /// <summary>
        /// Last application passed to AddWpfHandler; a second call overwrites this field without
        /// removing the earlier subscription.
        /// </summary>
        static Application _application;

        public static void Init(ILoggerProvider loggerProvider)
        {
            LoggingService.Init(loggerProvider);
        }

        public static void AddWpfHandler(Application application)
        {
            _application = application;

            _application.DispatcherUnhandledException += OnDispatcherUnhandledException;
        }

        public static void AddDomainUnhandledExceptionHandler()
        {
            AppDomain.CurrentDomain.UnhandledException += OnCurrentDomainUnhandledException;
        }

        public static void AddUnobservedTaskExceptionHandler()
        {
            TaskScheduler.UnobservedTaskException += TaskSchedulerOnUnobservedTaskException;
        }

        static void TaskSchedulerOnUnobservedTaskException(object sender, UnobservedTaskExceptionEventArgs e)
        {
            // The empty catch keeps a logging failure from throwing out of this event, which the
            // runtime raises from the finalizer thread.
            try
            {
                LogExceptions(sender, e.Exception);
            }
            catch
            {
            }
        }

        static void OnDispatcherUnhandledException(object sender, DispatcherUnhandledExceptionEventArgs e)
        {
            try
            {
                LogExceptions(sender, e.Exception);
            }
            catch
            {
            }
        }

        static void LogExceptions(object sender, Exception e)
        {
            sender.LogError("Unhandled exception", e);

            // Follows only the InnerException chain, so for an AggregateException the other
            // entries in InnerExceptions are not logged. For a faulted task wrapping one
            // exception, this logs the aggregate first, then the wrapped exception.
            while (e?.InnerException != null)
            {
                e = e.InnerException;
                sender.LogError("Unhandled inner exception", e);
            }
        }

        static void OnCurrentDomainUnhandledException(object sender, UnhandledExceptionEventArgs e)
        {
            try
            {
                // ExceptionObject is typed object and need not be an Exception, so the as-cast can
                // yield null.
                var exception = e.ExceptionObject as Exception;
                if (exception != null)
                {
                    LogExceptions(sender, exception);
                }
                else
                {
                    sender.LogError("Application Unhandled exception with no exception information", null);
                }
            }
            catch
            {
            }
        }
    }
}
