/*
 * Installs process-wide handlers that log an unhandled exception, pass it to an optional extra
 * handler, and then end the process with exit code 1. Init stores the extra handler and hooks the
 * AppDomain event. AddWpfHandler hooks one WPF application's dispatcher and stores that
 * application, which the dispatcher handler needs for Shutdown. If Init was never called, the
 * extra handler is null and is skipped.
 */
using Autofac;
using System;
using System.Windows;
using System.Windows.Threading;
using Tobii.Experience.Logging;
using Tobii.Experience.Logging.Abstractions;

namespace Tobii.Configuration.Logging
{
    public static class LoggingHelper
    {
        private static Application _application;
        private static Action<Exception> _additionalExceptionHandler;

        public static void Init(Action<Exception> additionalExceptionHandler, IContainer container)
        {
            _additionalExceptionHandler = additionalExceptionHandler;

            AppDomain.CurrentDomain.UnhandledException += OnCurrentDomainUnhandledException;
        }

        public static void AddWpfHandler(Application application)
        {
            _application = application;
            _application.DispatcherUnhandledException += OnDispatcherUnhandledException;
        }

        private static void OnDispatcherUnhandledException(object sender, DispatcherUnhandledExceptionEventArgs e)
        {
            // Marking the exception handled stops WPF from rethrowing it, so this method alone
            // decides how the application ends.
            e.Handled = true;
            try
            {
                sender.LogError("Dispatcher Unhandled exception", e.Exception);
                _additionalExceptionHandler?.Invoke(e.Exception);
            }
            finally
            {
                // Running in finally means the application shuts down even when logging or the
                // extra handler throws.
                _application.Shutdown(1);
            }
        }

        private static void OnCurrentDomainUnhandledException(object sender, UnhandledExceptionEventArgs e)
        {
            try
            {
                if (e.ExceptionObject is Exception ex)
                {
                    // When the exception wraps another, the inner one is logged. The extra handler
                    // below still receives the outer exception.
                    Exception innerException = ex.InnerException ?? ex;
                    sender.LogError("Application Unhandled exception", innerException);
                }
                else
                {
                    sender.LogError("Application Unhandled exception with no exception information", null);
                }

                // A thrown object that is not an Exception reaches the extra handler as null.
                _additionalExceptionHandler?.Invoke(e.ExceptionObject as Exception);
            }
            finally
            {
                // Environment.Exit ends the process from inside finally, whatever happened above.
                Environment.Exit(1);
            }
        }
    }
}
