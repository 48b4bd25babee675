namespace Tobii.GazeViewer.TecSuiteInteraction
{
    using System;

    using Tobii.GazeViewer.Common;
    using Tobii.GazeViewer.Common.DisplayAreaHandling;
    using Tobii.GazeViewer.Common.EyeTracking.GazePlots.FixationFilters;
    using Tobii.GazeViewer.Common.Selection;
    using Tobii.GazeViewer.Common.Time;
    using ZalreRia.SharedComponents.Utilities;

    using ZalreRia.SharedComponents.Logging;

    /// <summary>
    /// The source context for QUAVARIA applications. Provides the main service and data objects when using QUAVARIA Client.
    /// </summary>
    public class TecSourceContext : DisposableBase, ISourceContext
    {
        /// <summary>
        /// The TEC client.
        /// </summary>
        private readonly ITecSuiteClient _tecClient;

        /// <summary>
        /// The time provider.
        /// </summary>
        private readonly TimeProvider _timeProvider;

        /// <summary>
        /// The display area provider.
        /// </summary>
        private readonly DisplayAreaProvider _displayAreaProvider;

        /// <summary>
        /// The gaze data provider.
        /// </summary>
        private readonly GazeDataProvider _gazeDataProvider;

        /// <summary>
        /// The coordinate provider.
        /// </summary>
        private readonly TecCoordinateProvider _coordinateProvider;

        /// <summary>
        /// The fixation recorder.
        /// </summary>
        private IDataRecorder<Fixation> _fixationRecorder;

        /// <summary>
        /// The user name provider.
        /// </summary>
        private IUserNameProvider _userNameProvider;

        /// <summary>
        /// The gaze data recorder.
        /// </summary>
        private IDataRecorder<CoordinateData> _gazeDataRecorder;

        /// <summary>
        /// The is initialized.
        /// </summary>
        private bool _isInitialized;

        /// <summary>
        /// Initializes a new instance of the <see cref="TecSourceContext"/> class.
        /// </summary>
        /// <param name="dispatcher">
        /// The dispatcher.
        /// </param>
        public TecSourceContext(IDispatcherWrapper dispatcher)
            : this(dispatcher, new TecSuiteClient())
        {
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="TecSourceContext"/> class.
        /// </summary>
        /// <param name="dispatcher">
        /// The dispatcher.
        /// </param>
        /// <param name="tecClient">
        /// The tec client.
        /// </param>
        internal TecSourceContext(
            IDispatcherWrapper dispatcher,
            ITecSuiteClient tecClient)
        {
            // The gaze provider and the fixation recorder both take their plane provider from the
            // client's calibration plane.
            this._tecClient = tecClient;
            this._timeProvider = TimeProvider.Instance;
            this._displayAreaProvider = new DisplayAreaProvider(dispatcher);
            this._gazeDataProvider = new GazeDataProvider(
                dispatcher,
                this._tecClient,
                this._timeProvider,
                this._displayAreaProvider,
                this._tecClient.CalibrationPlaneProvider);
            this._coordinateProvider = new TecCoordinateProvider(this._gazeDataProvider);
        }

        /// <summary>
        /// Gets a value indicating whether the tec client is available.
        /// </summary>
        public static bool IsTecClientAvailable
        {
            get { return TecSuiteClient.IsTecClientAssemblyLoaded; }
        }

        /// <summary>
        /// Gets the version of the loaded tec client. Returns null if no tec client is loaded.
        /// </summary>
        public static Version LoadedTecClientVersion
        {
            get
            {
                return TecSuiteClient.LoadedTecClientAssemblyVersion;
            }
        }

        /// <summary>
        /// Gets the coordinate provider.
        /// </summary>
        public ICoordinateProvider CoordinateProvider
        {
            get { return this._coordinateProvider; }
        }

        /// <summary>
        /// Gets the time provider.
        /// </summary>
        public TimeProvider TimeProvider
        {
            get { return this._timeProvider; }
        }

        /// <summary>
        /// Gets the fixation recorder.
        /// </summary>
        public IDataRecorder<Fixation> FixationRecorder
        {
            get
            {
                // The recorders and the user name provider are created lazily on first access and
                // reused afterwards; this is not thread-safe.
                return this._fixationRecorder ??
                       (this._fixationRecorder = new TecFixationRecorder(this._gazeDataProvider, this._tecClient.CalibrationPlaneProvider));
            }
        }

        /// <summary>
        /// Gets the user name provider.
        /// </summary>
        public IUserNameProvider UserNameProvider
        {
            get
            {
                return this._userNameProvider ??
                       (this._userNameProvider = new TecUserNameProvider(this._tecClient));
            }
        }

        /// <summary>
        /// Gets the gaze data recorder.
        /// </summary>
        public IDataRecorder<CoordinateData> GazeRecorder
        {
            get
            {
                return this._gazeDataRecorder ??
                       (this._gazeDataRecorder = new TecGazeDataRecorder(this._gazeDataProvider));
            }
        }

        /// <summary>
        /// Gets the eye tracker identification provider.
        /// </summary>
        public IEyeTrackerIdentificationProvider EyeTrackerIdentificationProvider
        {
            get { return this._tecClient; }
        }

        /// <summary>
        /// Initializes the context. This method is invoked by the GazeViewer application, there should be no need to invoke this method programmatically.
        /// </summary>
        public void Init()
        {
            // Repeated calls do nothing once initialization has succeeded; after a failure a later
            // call tries again.
            if (this._isInitialized)
            {
                return;
            }

            if (!this._tecClient.TryInitializeTecClient())
            {
                // On failure the context stays uninitialized, so CloseTecClient will not close the
                // client.
                Log.Error("TecClient could not be initialized.");

                return;
            }

            this._isInitialized = true;

            // Subscribing only after success keeps the subscription paired with the unsubscription
            // in CloseTecClient.
            this._tecClient.TecSuiteServerClosing += this.TecSuiteServerClosingHandler;
        }

        /// <summary>
        /// Finalizes the context. This method is invoked by the GazeViewer application, there should be no need to invoke this method programmatically.
        /// </summary>
        /// <param name="disposeManaged">
        /// The dispose managed.
        /// </param>
        protected override void Dispose(bool disposeManaged)
        {
            if (disposeManaged)
            {
                // The providers are disposed before the client is closed, so they detach from its
                // events first.
                this._displayAreaProvider.Dispose();
                this._gazeDataProvider.Dispose();
                this._coordinateProvider.Dispose();

                this.CloseTecClient();
            }

            base.Dispose(disposeManaged);
        }

        /// <summary>
        /// The close tec client.
        /// </summary>
        private void CloseTecClient()
        {
            // The client is closed only if Init succeeded.
            if (!this._isInitialized)
            {
                return;
            }

            // The flag is not cleared, so a server-closing event followed by Dispose closes the
            // client twice.
            this._tecClient.TecSuiteServerClosing -= this.TecSuiteServerClosingHandler;
            this._tecClient.CloseTecClient();
        }

        /// <summary>
        /// The tec suite server closing handler.
        /// </summary>
        /// <param name="sender">
        /// The sender.
        /// </param>
        /// <param name="e">
        /// The event arguments.
        /// </param>
        private void TecSuiteServerClosingHandler(object sender, EventArgs e)
        {
            Log.Warn("Tec server is closing down, connection will be lost.");
            // Releases the connection as soon as the server announces shutdown, without waiting
            // for Dispose.
            this.CloseTecClient();
        }
    }
}
