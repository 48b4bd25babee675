namespace ZalreRia.SharedComponents.Application
{
    using System;
    using System.Windows;
    using System.Windows.Threading;
    using Logging;

    /// <summary>
    /// Base of the single-instance WPF applications: on startup it initializes, then handles its
    /// own command line through ParseArguments, as it does the arguments forwarded later. An
    /// unhandled exception is logged, shown to the user and ends the application.
    /// </summary>
    public abstract class ApplicationBase : System.Windows.Application, IDisposable
    {
        private bool _isDisposed;

        protected ApplicationBase()
        {
            DispatcherUnhandledException += OnDispatcherUnhandledException;
        }

        public void ProcessArguments(bool isForwarding, string[] args)
        {
            ParseArguments(isForwarding, args);
        }

        public void Dispose()
        {
            if (_isDisposed)
            {
                return;
            }

            _isDisposed = true;
            Dispose(true);
            GC.SuppressFinalize(this);
        }

        protected override void OnStartup(StartupEventArgs e)
        {
            base.OnStartup(e);
            Initialize();
            ProcessArguments(false, e.Args);
        }

        protected override void OnExit(ExitEventArgs e)
        {
            Dispose();
            base.OnExit(e);
        }

        protected virtual void Initialize()
        {
        }

        protected abstract void ParseArguments(bool isForwarding, string[] args);

        /// <summary>
        /// The message shown before the application ends on an unhandled exception; none when empty.
        /// </summary>
        protected virtual string UserMessageOnShutdownAtUnhandledException()
        {
            return string.Empty;
        }

        protected virtual void Dispose(bool disposeManaged)
        {
            if (disposeManaged)
            {
                DispatcherUnhandledException -= OnDispatcherUnhandledException;
            }
        }

        private void OnDispatcherUnhandledException(object sender, DispatcherUnhandledExceptionEventArgs e)
        {
            Log.Fatal("Unhandled exception, shutting down.", e.Exception);
            e.Handled = true;

            var message = UserMessageOnShutdownAtUnhandledException();
            if (!string.IsNullOrEmpty(message))
            {
                MessageBox.Show(message, string.Empty, MessageBoxButton.OK, MessageBoxImage.Error);
            }

            Shutdown(1);
        }
    }
}
