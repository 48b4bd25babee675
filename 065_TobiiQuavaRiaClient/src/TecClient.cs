using System;
using System.Configuration;
using System.Diagnostics;
using System.Globalization;
using System.IO;
using System.Reflection;
using System.Threading;
using System.Windows.Threading;
using Tobii.QuavaRia.Client.Interaction;
using Tobii.QuavaRia.Client.Services;
using Tobii.QuavaRia.Client.Utilities;
using Tobii.QuavaRia.Common;
using Tobii.QuavaRia.Common.Data;
using Tobii.QuavaRia.Common.Logging;
using Tobii.QuavaRia.Common.ServiceBase;
using Tobii.QuavaRia.Common.ServiceContracts;
using Tobii.QuavaRia.Client.Utilities.Logging;

namespace Tobii.QuavaRia.Client
{
    /// <summary>
    /// Provides a public static facade to the SDK and handles the communication and locking thereof
    /// with the local Server process.
    /// </summary>
    public static class TecClient
    {
        /// <summary>
        /// The "low tension" server log switch, can be used for testing purposes.
        /// </summary>
        private const string ServerLogSwitch = "-log";

        /// <summary>
        /// Max time in seconds the client should wait for the server to complete start up.
        /// </summary>
        private const int StartServerTimeoutSec = 120;

        private static bool _initialized;

        /// <summary>
        /// The dispatcher of the main thread, i.e. the thread that calls
        /// TecClient.Init(...)
        /// </summary>
        private static Dispatcher _mainDispatcher;
        private static Configuration _configuration;
        private static IEyeControlService _eyeControlService;
        private static ClientInteractionManager _interactionManager;
        private static string _clientName;
        private static string _authorizationCode;
        private static IErrorReportingService _errorReportingService;
        private static bool _isServerShuttingDown;
        #region Events

        /// <summary>
        /// Occurs when the current culture has changed.
        /// </summary>
        public static event EventHandler<CurrentCultureChangedEventArgs> CurrentCultureChanged
        {
            add { InteractionManager.CurrentCultureChanged += value; }
            remove { InteractionManager.CurrentCultureChanged -= value; }
        }

        /// <summary>
        /// Occurs when the server is about to shut down.
        /// </summary>
        public static event EventHandler<EventArgs> ServerIsShuttingDown;

        /// <summary>
        /// Occurs when the client has successfully reregistered with the server after the communication channel faulted.
        /// </summary>
        /// <remarks>
        /// The event is raised on the main thread.
        /// </remarks>
        public static event EventHandler Reregistered;

        /// <summary>
        /// Occurs when the communication channel with the server has faulted but may still be recoverable (i.e. have not been terminated).
        /// </summary>
        /// <remarks>
        /// Subscribe to this event to get a last chance to save any state while the communication channel is still available (if that's the case).
        /// (Default) Behavior: When all event handlers for this event have run this channel will attemt to reinitiate a conenction with the server.
        /// TecClient.Reregistered event will be raised when a reconnect attempt succeeds.
        /// </remarks>
        public static event EventHandler<CommunicationFaultedEventArgs> CommunicationFaulted;

        /// <summary>
        /// Occurs when the InteractionMode has changed.
        /// </summary>
        public static event EventHandler<InteractionModeChangedEventArgs> InteractionModeChanged
        {
            add { InteractionManager.InteractionModeChanged += value; }
            remove { InteractionManager.InteractionModeChanged -= value; }
        }

        #endregion Events

        #region Properties

        /// <summary>
        /// Checks if the TecClient is initialized.
        /// </summary>
        public static bool IsInitialized
        {
            get { return _initialized; }
        }

        /// <summary>
        /// Checks the state of the Server process and determines whether a connection has been established.
        /// </summary>
        /// <returns>True if the process exists and has established a connection. Otherwise, false.</returns>
        /// <remarks>
        /// Accessible after TecClient has been initialized.
        /// </remarks>
        public static bool IsServerRunning
        {
            get
            {
                if (IsServerProcessRunning)
                {
                    try
                    {
                        return WaitForServer();
                    }
                    catch (QuavaRiaException ex)
                    {
                        _errorReportingService.LogError("Failed to wait for server when evaluating IsServerRunning property.", ex);
                        return false;
                    }
                }
                else
                {
                    return false;
                }
            }
        }

        /// <summary>
        /// Whether the server process is already running at all (not for this client certainly).
        /// </summary>
        private static bool IsServerProcessRunning
        {
            get
            {
                return Process.GetProcessesByName(Path.GetFileNameWithoutExtension(PathsAndConstants.ServerExecutable)).Length > 0;
            }
        }

        /// <summary>
        /// Gets the clients name.
        /// </summary>
        /// <remarks>
        /// Accessible after TecClient has been initialized.
        /// </remarks>
        public static string ClientName
        {
            get { return _clientName; }
        }

        /// <summary>
        /// Gets or sets the interaction mode, normally determined by server settings.
        /// </summary>
        /// <exception cref="System.InvalidOperationException">Thrown when TecClient is not initialized.</exception>
        /// <remarks>
        /// Accessible after TecClient has been initialized.
        /// </remarks>
        public static InteractionMode InteractionMode
        {
            get { return EyeControlService.InteractionMode.ConvertEnumToEnum<Common.Data.InteractionMode, InteractionMode>(); }
            set { EyeControlService.InteractionMode = value.ConvertEnumToEnum<InteractionMode, Common.Data.InteractionMode>(); }
        }

        /// <summary>
        /// Gets or sets the current culture.
        /// </summary>
        /// <exception cref="System.InvalidOperationException">Thrown when TecClient is not initialized.</exception>
        /// <exception cref="System.ArgumentNullException">Thrown when setting the value to null.</exception>
        /// <remarks>
        /// Accessible after TecClient has been initialized.
        /// </remarks>
        public static CultureInfo CurrentCulture
        {
            get { return new CultureInfo(EyeControlService.CurrentCulture); }
            set
            {
                if (value == null)
                {
                    throw new ArgumentNullException("value");
                }

                EyeControlService.CurrentCulture = value.Name;
            }
        }

        /// <summary>
        /// Gets the version of the client.
        /// </summary>
        public static Version Version
        {
            get { return Assembly.GetExecutingAssembly().GetName().Version; }
        }

        /// <summary>
        /// Exposes the underlying logging service, for the convenience of user code needing standard MPACI logging.
        /// </summary>
        public static IErrorReportingService MpaciErrorReportingService
        {
            get { return _errorReportingService; }
        }

        /// <summary>
        /// Gets or sets whether all windows should be treated as native for interactions as opposed to
        /// those registered without explicit context in Interaction.Regions API.
        /// </summary>
        /// <remarks>
        /// Accessible after TecClient has been initialized.
        /// </remarks>
        public static bool? TreatAllWindowsAsNative
        {
            get
            {
                // This very existence of this variable depends on assumption of a single implementation of IInteractionManager,
                // i.e. ClientInteractionManager.
                var im = InteractionManager;
                if (im != null)
                {
                    var irm = im.RegionManager as InteractionRegionManager;
                    if (irm != null)
                    {
                        return irm.TreatAllWindowsAsNative;
                    }
                }

                return null;
            }

            set
            {
                var im = InteractionManager;
                if (im != null)
                {
                    var irm = im.RegionManager as InteractionRegionManager;
                    if (irm != null && value.HasValue)
                    {
                        irm.TreatAllWindowsAsNative = value.Value;
                    }
                }
            }
        }

        #endregion Properties

        #region Public methods

        /// <summary>
        /// Using this method the client is able to register itself with the server.
        /// </summary>
        /// <param name="clientName">The name of the client.</param>
        /// <exception cref="System.InvalidOperationException">
        /// Thrown if registration has already occured.
        /// </exception>
        /// <exception cref="System.ArgumentNullException">Thrown when clientName is null.</exception>
        public static void Init(string clientName)
        {
            Init(clientName, string.Empty);
        }

        /// <summary>
        /// Using this method the client is able to register itself with the server.
        /// </summary>
        /// <param name="clientName">The name of the client.</param>
        /// <param name="password">The password or certificate issued for the client.</param>
        /// <exception cref="System.InvalidOperationException">
        /// Thrown if registration has already occured.
        /// </exception>
        /// <exception cref="System.ArgumentNullException">Thrown when clientName is null.</exception>
        public static void Init(string clientName, string password)
        {
            if (_initialized)
            {
                throw new InvalidOperationException("TecClient has already been initialized.");
            }

            var dispatcher = Dispatcher.CurrentDispatcher;
            var serviceLoggingBuffer = new ErrorReportingService();
            try
            {
                serviceLoggingBuffer.AddLogger(new EventViewerLogger(PathsAndConstants.ClientEventLog));
            }
            catch (Exception ex)
            {
                Trace.TraceError("Error: Failed to init client event viewer logging.", ex);
            }

            var interactionManager = new ClientInteractionManager(dispatcher, serviceLoggingBuffer);
            var eyeControlService = new WcfEyeControlClient(interactionManager, Configuration);

            Init(clientName, password, eyeControlService, true, interactionManager, serviceLoggingBuffer);
        }

        /// <summary>
        /// Clean up.
        /// </summary>
        /// <remarks>Call when the client wants to close the connection with the server.</remarks>
        public static void Close()
        {
            if (_initialized)
            {
                _initialized = false;

                _errorReportingService.LogInfoFormat("TecClient is being closed for client '{0}'.", _clientName);

                Calibration.Close();
                EyeTracker.Close();
                Settings.Close();
                TrackStatus.Close();
                WindowsControl.Close();
                Gaze.Close();
                Regions.Close();
                Licensing.Close();

                // The last thing we do - don't use the server after this
                CloseServerConnection();

                _mainDispatcher.UnhandledException -= MainDispatcherOnUnhandledException;
                AppDomain.CurrentDomain.UnhandledException -= CurrentDomainOnUnhandledException;

                _errorReportingService.Dispose();
                _interactionManager = null;
            }
        }

        private static void CloseServerConnection()
        {
            // Unsubscribe events for reregistration (ClientBase)
            var clientBase = _eyeControlService as WcfEyeControlClient;
            if (clientBase != null)
            {
                clientBase.StateChanged -= OnServiceStateChanged;
            }

            // Close the communication channel (ClientBase.)
            var cb = _eyeControlService as IDisposable;
            if (cb != null)
            {
                cb.Dispose();
            }

            _eyeControlService = null;
        }

        #endregion Public methods

        #region Internal methods

        /// <summary>
        /// Starts the local server process, if not already started.
        /// </summary>
        internal static void StartServerProcess(bool showLog)
        {
            if (IsServerRunning)
            {
                return;
            }

            _errorReportingService.LogInfo("Client is starting the Server application.");

            // look in current execution assemblies location first then the TecSuites installation location
            string serverExePath = Path.Combine(Path.GetDirectoryName(Assembly.GetExecutingAssembly().Location),
                                                PathsAndConstants.ServerExecutable);
            if (!File.Exists(serverExePath))
            {
                serverExePath = Path.Combine(PathsAndConstants.TecSuiteProgramFilesFolder,
                                             PathsAndConstants.ServerExecutable);
            }

            // Does the file exist?
            if (!File.Exists(serverExePath))
            {
                throw new QuavaRiaException(string.Format(CultureInfo.InvariantCulture,
                                                        "Could not launch the server (path: '{0}').",
                                                        serverExePath));
            }

            var pStart = new ProcessStartInfo(serverExePath, showLog ? ServerLogSwitch : string.Empty);
            DateTime serverStart = DateTime.Now;
            Process serverProcess = Process.Start(pStart);
            double serverStartDurationSec = DateTime.Now.Subtract(serverStart).TotalSeconds;
            if (serverStartDurationSec > 30)
            {
                _errorReportingService.LogWarnFormat(
                    "Server ({0}) process startup time was {1} seconds.{2}{2}Possible cause: {3}{2}{2}Possible solutions: {4}",
                    serverExePath,
                    serverStartDurationSec,
                    Environment.NewLine,
                    "If there's currently no network connetion this might be caused by the Certificate Revocation List check.",
                    "1) Connect the network during the next server startup. 2) If no network connection is intended to be used with this computer, consider disabling the CRL check.");
            }


            if (serverProcess == null)
            {
                throw new QuavaRiaException("There was a problem trying to start the server process.");
            }

            _errorReportingService.LogInfo("Started server process with pid: " + serverProcess.Id);

            // Server process is asynchronously starting, so we have to wait for it to create and hold
            // the semaphore.
            WaitForServer();
        }

        /// <summary>
        /// Registers the client with the server using a provided client implementation. This might be useful
        /// when unit testing.
        /// </summary>
        public static void Init(string clientName, string password, IEyeControlService eyeControlService, bool startServerProcess,
                                ClientInteractionManager interactionManager, IErrorReportingService errorReportingService)
        {
            if (clientName == null)
            {
                throw new ArgumentNullException("clientName");
            }
            if (password == null)
            {
                throw new ArgumentNullException("password");
            }
            if (eyeControlService == null)
            {
                throw new ArgumentNullException("eyeControlService");
            }
            if (interactionManager == null)
            {
                throw new ArgumentNullException("interactionManager");
            }
            if (errorReportingService == null)
            {
                throw new ArgumentNullException("errorReportingService");
            }

            if (_initialized)
            {
                return;
            }

            _isServerShuttingDown = false;
            _errorReportingService = errorReportingService;
            _interactionManager = interactionManager;
            _mainDispatcher = _interactionManager.MainDispatcher;
            _mainDispatcher.UnhandledException += MainDispatcherOnUnhandledException;
            AppDomain.CurrentDomain.UnhandledException += CurrentDomainOnUnhandledException;

            var clientExecutionAssembly = Assembly.GetExecutingAssembly();
            _errorReportingService.LogInfoFormat("TecClient is being initialized with name '{0}'.", clientName);
            _errorReportingService.LogInfoFormat("TecClient Framework v{0} Codebase '{1}'.", clientExecutionAssembly.GetName().Version, clientExecutionAssembly.Location);

            int maxRetries = 5;
            while (maxRetries > 0)
            {
                try
                {
                    if (startServerProcess && !IsServerRunning)
                    {
                        StartServerProcess(false);
                    }

                    PerformRegistration(eyeControlService, clientName, password);

                    _errorReportingService.LogInfoFormat("Registration with server completed for client '{0}'.", clientName);

                    break;
                }
                catch (Exception e)
                {
                    _errorReportingService.LogErrorFormat(e, "Error trying to register with the server{0}", maxRetries > 1 ? ", waiting to retry." : ".");

                    maxRetries --;

                    if (maxRetries == 0)
                    {
                        throw new QuavaRiaException("Error trying to register with the server.", e);
                    }

                    // Throttle if starting the server process to continue.
                    Thread.Sleep(2000);
                }
            }

            InteractionManager.ActivateRegionManager();

            // Initialize the SDK functionality
            Calibration.Init(InteractionManager, eyeControlService);
            EyeTracker.Init(InteractionManager, eyeControlService);
            Settings.Init(clientName, InteractionManager, eyeControlService);
            TrackStatus.Init(InteractionManager, eyeControlService);
            WindowsControl.Init(InteractionManager, eyeControlService);
            Gaze.Init(InteractionManager, eyeControlService);
            Regions.Init(InteractionManager.RegionManager);
            Licensing.Init(eyeControlService);

            // Configure client logging based on underlying service settings
            int logLevel = Settings.CurrentClient.GetSettings().GlobalLogLevel;
            if (Enum.IsDefined(typeof(LogLevel), logLevel))
            {
                _errorReportingService.Level = (LogLevel)Enum.ToObject(typeof(LogLevel), logLevel);
            }

            InteractionManager.ServerIsShuttingDown += OnServerIsShuttingDown;

            _initialized = true;
        }

        /// <summary>
        /// Checks if the call is made from the main thread.
        /// </summary>
        /// <returns>True if on the main thread, false otherwise.</returns>
        public static bool IsOnMainThread()
        {
            if (Dispatcher.CurrentDispatcher != _mainDispatcher)
            {
                return false;
            }

            return true;
        }

        #endregion

        #region Private methods

        private static void PerformRegistration(IEyeControlService eyeControlService, string clientName, string authorizationCode)
        {
            // First store for potential recovery use
            _clientName = clientName;
            _authorizationCode = authorizationCode;
            _eyeControlService = eyeControlService;

            // Do actual registration
            eyeControlService.Register(Process.GetCurrentProcess().Id, clientName, authorizationCode);
            InteractionManager.EyeControlService = eyeControlService;

            // Whether the channel enables subscribe to wcf communication state change events; only available for actual Wcf communication channels
            var wcfClientBase = _eyeControlService as WcfEyeControlClient;
            if (wcfClientBase != null)
            {
                // Its important this is set after everything made in the if-clause above has been set and initialized
                wcfClientBase.StateChanged += OnServiceStateChanged;
            }
        }

        /// <summary>
        /// Handles Wcf communication channel state changes.
        /// </summary>
        /// <param name="sender">Object raising the event.</param>
        /// <param name="e">Event arguments describing the communication state.</param>
        private static void OnServiceStateChanged(object sender, CommunicationStateChangedEventArgs e)
        {
            switch (e.State)
            {
                case System.ServiceModel.CommunicationState.Faulted:
                    // When the server is shutting down the client code is not notified and no reconnect is attempted.
                    if (!_isServerShuttingDown)
                    {
                        _errorReportingService.LogWarnFormat("The interaction service channel has faulted, client '{0}' will try to reregister indefinitely.", _clientName);

                        // Let the client code react to the faulted state, otherwise only the reregistration event is raised on successful reconnect.
                        // (which is the default behavior)
                        var faultedEventArgs = new CommunicationFaultedEventArgs();
                        var faultedHandler = CommunicationFaulted;
                        if (faultedHandler != null)
                        {
                            _mainDispatcher.Invoke((Action)(() => faultedHandler(null, faultedEventArgs)));
                        }

                        // No reconnect was requested.
                        if (faultedEventArgs.InitiateReconnect == false)
                        {
                            break;
                        }
                    }

                    // Stop listening to the faulted channel while reregistering.
                    var clientBase = _eyeControlService as WcfEyeControlClient;
                    clientBase.StateChanged -= OnServiceStateChanged;
                    int reregistrationAttempts = 0;

                    // Attempt to reregister
                    while (!_isServerShuttingDown)
                    {
                        try
                        {
                            reregistrationAttempts ++;

                            _errorReportingService.LogInfoFormat("Attempting to reregister client '{0}'.", _clientName);

                            // If trying to reconnect and lots of attempts fails, maybe the server needs to be restarted?
                            if (reregistrationAttempts > 5 && !IsServerRunning)
                            {
                                _errorReportingService.LogWarn("The server is not running, attempting to restart server...");
                                StartServerProcess(false);
                            }

                            _eyeControlService.Register(Process.GetCurrentProcess().Id, _clientName, _authorizationCode);
                            clientBase.StateChanged += OnServiceStateChanged;
                            InteractionManager.ResubscribeEvents();

                            _errorReportingService.LogInfo("Client successfully reregistered.");

                            // Indicate success to the client, even when we really have no idea whether it will be able to handle the communication
                            // at a later time.
                            var reregisterHandler = Reregistered;
                            if (reregisterHandler != null)
                            {
                                _mainDispatcher.BeginInvoke((Action) (() => reregisterHandler(null, EventArgs.Empty)));
                            }
                            break;
                        }
                        catch (Exception)
                        {
                            // Wait before the next attempt.
                            Thread.Sleep(3000);
                        }
                    }

                    break;
            }
        }

        private static void OnServerIsShuttingDown(object sender, EventArgs e)
        {
            // We should not do any more reregistration after this point.
            _isServerShuttingDown = true;
            _errorReportingService.LogInfoFormat("ServerIsShuttingDown event recieved by client '{0}'", _clientName);
            var handler = ServerIsShuttingDown;
            if (handler != null)
            {
                handler(sender, new EventArgs());
            }
        }

        internal static ClientInteractionManager InteractionManager
        {
            get
            {
                if (_interactionManager == null)
                {
                    throw new InvalidOperationException("Client framework has not been initialized.");
                }

                return _interactionManager;
            }
        }

        /// <summary>
        /// Gets the eye control service instance (for internal use only). If TecClient is not
        /// initialized an InvalidOperationException is thrown.
        /// </summary>
        private static IEyeControlService EyeControlService
        {
            get
            {
                if (_eyeControlService == null)
                {
                    throw new InvalidOperationException("Client framework has not been initialized.");
                }

                return _eyeControlService;
            }
        }

        /// <summary>
        /// Loads the clients own app config which translates to client.exe.config.
        /// </summary>
        private static Configuration Configuration
        {
            get
            {
                if (_configuration == null)
                {
                    var configurationLocal = GetAppConfigFromFile(PathsAndConstants.ClientAppConfig);
                    if (configurationLocal.HasFile == false)
                    {
                        throw new QuavaRiaException(
                            string.Format(CultureInfo.InvariantCulture,
                                          "Could not load the client application configuration file from file '{0}'.",
                                          PathsAndConstants.ClientAppConfig));
                    }

                    _configuration = configurationLocal;
                }

                return _configuration;
            }
        }

        private static Configuration GetAppConfigFromFile(string filename)
        {
            var fileMap = new ExeConfigurationFileMap { ExeConfigFilename = filename };
            return ConfigurationManager.OpenMappedExeConfiguration(fileMap, ConfigurationUserLevel.None);
        }

        /// <summary>
        /// Wait for the Server to start.
        /// </summary>
        private static bool WaitForServer()
        {
            // Wait for the server semaphore to be acquired.
            using (var semaphore = new Semaphore(0, 1, PathsAndConstants.ServerExecutable))
            {
                int timeoutSec = StartServerTimeoutSec;
                while (timeoutSec > 0)
                {
                    if (_isServerShuttingDown)
                    {
                        return false;
                    }

                    // Check if the process still exists
                    if (IsServerProcessRunning == false)
                    {
                        _errorReportingService.LogWarn(
                            "The server process was closed while waiting for it. It might have been in the process of shutting down.");
                        return false;
                    }

                    // Wait for the semaphore to be acquired.
                    if (semaphore.WaitOne(1000) == false)
                    {
                        timeoutSec--;
                    }
                    else
                    {
                        semaphore.Release();
                        return true;
                    }
                }

                throw new QuavaRiaException(
                    "The server didn't start in a timely fashion, please check the server log file.");
            }
        }
        
        /// <summary>
        /// Logging event.
        /// </summary>
        private static void MainDispatcherOnUnhandledException(object sender, DispatcherUnhandledExceptionEventArgs dispatcherUnhandledExceptionEventArgs)
        {
            _errorReportingService.LogErrorFormat(dispatcherUnhandledExceptionEventArgs.Exception, "Unhandled exception in client '{0}'", _clientName);
        }

        /// <summary>
        /// Logging event.
        /// </summary>
        private static void CurrentDomainOnUnhandledException(object sender, UnhandledExceptionEventArgs unhandledExceptionEventArgs)
        {
            _errorReportingService.LogErrorFormat(unhandledExceptionEventArgs.ExceptionObject as Exception, "Unhandled appdomain exception in client '{0}'", _clientName);
        }
        #endregion
    }

    /// <summary>
    /// The event arguments used for server event OnCurrentCultureChanged
    /// </summary>
    public sealed class CurrentCultureChangedEventArgs : EventArgs
    {
        /// <summary>
        /// Gets the culture.
        /// </summary>
        public string CurrentCulture { get; private set; }

        /// <summary>
        /// Constructor
        /// </summary>
        /// <param name="value">The CurrentCulture in the key-value pair associated with the server event.</param>
        public CurrentCultureChangedEventArgs(string value)
        {
            CurrentCulture = value;
        }
    }

    /// <summary>
    /// Event arguments for when the Wcf communication channel has encountered an error and the SDK client will reconnect.
    /// </summary>
    public sealed class CommunicationFaultedEventArgs : EventArgs
    {
        /// <summary>
        /// When this is true the SDK client will attempt to reconnect with the server.
        /// </summary>
        public bool InitiateReconnect { get; private set; }
        
        /// <summary>
        /// Constructor.
        /// </summary>
        public CommunicationFaultedEventArgs()
        {
            // By default, reconnect will occur.
            InitiateReconnect = true;
        }
    }

    /// <summary>
    /// The event arguments for event TecClient.InteractionModeChanged.
    /// </summary>
    public sealed class InteractionModeChangedEventArgs : EventArgs
    {
        /// <summary>
        /// Gets the new interaction mode.
        /// </summary>
        public InteractionMode InteractionMode { get; private set; }

        /// <summary>
        /// Constructor
        /// </summary>
        /// <param name="interactionMode">The interaction mode used in TecClient.InteractionMode property.</param>
        public InteractionModeChangedEventArgs(InteractionMode interactionMode)
        {
            InteractionMode = interactionMode;
        }
    }

    /// <summary>
    /// Exception thrown when something within the QuavaRia failes.
    /// </summary>
    [Serializable]
    public sealed class QuavaRiaException : Exception
    {
        /// <summary>
        /// Constructor.
        /// </summary>
        public QuavaRiaException() { }

        /// <summary>
        /// Constructor.
        /// </summary>
        /// <param name="message">The message.</param>
        public QuavaRiaException(string message) : base(message) { }

        /// <summary>
        /// Constructor.
        /// </summary>
        /// <param name="message">The message</param>
        /// <param name="inner">Inner exception</param>
        public QuavaRiaException(string message, Exception inner) : base(message, inner) { }

        // A constructor is needed for serialization when an
        // exception propagates from a remote server to the client. 
        private QuavaRiaException(
            System.Runtime.Serialization.SerializationInfo info,
            System.Runtime.Serialization.StreamingContext context)
            : base(info, context) { }
    }
}
