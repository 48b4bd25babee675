using System;
using System.Linq;
using System.Windows;
using Tobii.EyeX.Client;
using Tobii.GazeViewer.Common;
using Tobii.GazeViewer.Common.DisplayAreaHandling;
using Tobii.GazeViewer.Common.EyeTracking.GazePlots.FixationFilters;
using Tobii.GazeViewer.Common.Selection;
using Tobii.GazeViewer.Common.Time;
using Tobii.GazeViewer.InputMethods.MouseTracking;
using Tobii.Interaction.Client;
using Tobii.Interaction.Framework;
using Tobii.Interaction.Model;
using DisposableBase = ZalreRia.SharedComponents.Utilities.DisposableBase;
using Environment = Tobii.EyeX.Client.Environment;

namespace EyeXFramework
{
    /// <summary>
    /// The gaze viewer's source on the engine: gaze points from a global gaze-point interactor (as coordinates on the
    /// display area), the current profile as user name, the tracker's serial number and model, and the screen the
    /// engine tracks. The recorders record its coordinates.
    /// </summary>
    public class EyeXSourceContext : DisposableBase, ISourceContext, ICoordinateProvider, IUserNameProvider, IEyeTrackerIdentificationProvider
    {
        private const string GazePointInteractorId = "GazeViewer.GazePoint";

        private readonly EyeXHost _host = new EyeXHost();
        private readonly DisplayAreaProvider _displayAreaProvider;
        private IDataRecorder<Fixation> _fixationRecorder;
        private IDataRecorder<CoordinateData> _gazeRecorder;
        private bool _isInitialized;

        public EyeXSourceContext(IDispatcherWrapper dispatcher)
        {
            _displayAreaProvider = new DisplayAreaProvider(dispatcher);
            TimeProvider = TimeProvider.Instance;
        }

        /// <summary>
        /// Whether the engine runs; false also when the client library cannot be loaded.
        /// </summary>
        public static bool IsEyeXAvailable
        {
            get
            {
                try
                {
                    return Environment.GetEyeXAvailability() == EyeXAvailability.Running;
                }
                catch (Exception)
                {
                    return false;
                }
            }
        }

        public event EventHandler<CoordinateChangedEventArgs> CoordinateChanged;
        public event EventHandler<CurrentUserNameChangedEventArgs> CurrentUserNameChanged;
        public event EventHandler<EyeTrackerIdentificationChangedEventArgs> IdentificationChanged;
        public event EventHandler<TrackedScreenChangedEventArgs> TrackedScreenChanged;

        public ICoordinateProvider CoordinateProvider => this;

        public TimeProvider TimeProvider { get; }

        public IDataRecorder<Fixation> FixationRecorder => _fixationRecorder ?? (_fixationRecorder = new MouseFixationRecorder(this, _displayAreaProvider));

        public IDataRecorder<CoordinateData> GazeRecorder => _gazeRecorder ?? (_gazeRecorder = new CoordinateDataRecorder(this));

        public IUserNameProvider UserNameProvider => this;

        public IEyeTrackerIdentificationProvider EyeTrackerIdentificationProvider => this;

        public string CurrentUserName { get; private set; }

        public string SerialNumber { get; private set; } = string.Empty;

        public string Model { get; private set; } = string.Empty;

        public string TrackedScreenDeviceName { get; private set; }

        /// <summary>
        /// Connects to the engine and starts the gaze point stream. Invoked by the GazeViewer application.
        /// </summary>
        public void Init()
        {
            if (_isInitialized)
            {
                return;
            }

            _isInitialized = true;
            _host.StateChanged += (sender, args) => UpdateUserName();
            _host.Start();
            var context = _host.Context;
            context.RegisterEventHandler(OnInteractionEvent);
            context.ConnectionStateChanged += (sender, args) => OnConnected(context);
            foreach (var statePath in StatePathsRead)
            {
                context.RegisterStateChangedHandler(statePath, OnStateChanged);
            }

            OnConnected(context);
        }

        private static readonly string[] StatePathsRead = { StatePaths.EyeTrackingInfo, StatePaths.EyeTrackingScreenBounds };

        /// <summary>
        /// Once connected, the gaze point interactor is committed and the current states are asked for (the
        /// state-changed handlers hear of changes only).
        /// </summary>
        private void OnConnected(Context context)
        {
            if (context.ConnectionState != ConnectionState.Connected)
            {
                return;
            }

            foreach (var statePath in StatePathsRead)
            {
                context.GetStateAsync(statePath, OnStateChanged);
            }

            Interactor interactor;
            var snapshot = context.CreateWithGlobalInteractor(GazePointInteractorId, out interactor);
            var parameters = new GazePointDataParams { GazePointDataMode = GazePointDataMode.LightlyFiltered };
            interactor.CreateGazePointDataBehavior(ref parameters);
            snapshot.CommitAsync(null);
        }

        private void OnInteractionEvent(InteractionEvent interactionEvent)
        {
            if (interactionEvent.InteractorId != GazePointInteractorId)
            {
                return;
            }

            foreach (var behavior in interactionEvent.Behaviors)
            {
                GazePointDataEventParams gazePoint;
                if (behavior.BehaviorType != BehaviorType.GazePoint || !behavior.TryGetGazePointDataEventParams(out gazePoint))
                {
                    continue;
                }

                // Gaze points are pixels of the virtual desktop; they are given as display independent units and as
                // fractions of the display area.
                var diuPoint = new Point(gazePoint.X, gazePoint.Y).ToDiuPoint();
                var normalizedPoint = new Point((diuPoint.X - _displayAreaProvider.DiuLeft) / _displayAreaProvider.DiuWidth,
                    (diuPoint.Y - _displayAreaProvider.DiuTop) / _displayAreaProvider.DiuHeight);
                var coordinate = new CoordinateData(TimeProvider.ElapsedMicroseconds, true, diuPoint, normalizedPoint);
                CoordinateChanged?.Invoke(this, new CoordinateChangedEventArgs(coordinate));
            }
        }

        private void OnStateChanged(IAsyncData data)
        {
            var state = data.GetDataAs<StateBag>();
            if (state == null)
            {
                return;
            }

            string serialNumber, model;
            if (state.TryGetStateValue(out serialNumber, StatePaths.EyeTrackingInfoSerialNumber) &&
                state.TryGetStateValue(out model, StatePaths.EyeTrackingInfoModelName) &&
                (serialNumber != SerialNumber || model != Model))
            {
                SerialNumber = serialNumber;
                Model = model;
                IdentificationChanged?.Invoke(this, new EyeTrackerIdentificationChangedEventArgs(serialNumber, model));
            }

            Tobii.Interaction.Client.Rect screenBounds;
            if (state.TryGetStateValue(out screenBounds, StatePaths.EyeTrackingScreenBounds))
            {
                var screen = System.Windows.Forms.Screen.AllScreens.FirstOrDefault(s =>
                    s.Bounds.X == (int)screenBounds.X && s.Bounds.Y == (int)screenBounds.Y &&
                    s.Bounds.Width == (int)screenBounds.Width && s.Bounds.Height == (int)screenBounds.Height);
                if (screen != null && screen.DeviceName != TrackedScreenDeviceName)
                {
                    TrackedScreenDeviceName = screen.DeviceName;
                    TrackedScreenChanged?.Invoke(this, new TrackedScreenChangedEventArgs(TrackedScreenDeviceName));
                }
            }
        }

        private void UpdateUserName()
        {
            var userName = _host.UserProfileName.IsValid ? _host.UserProfileName.Value : null;
            if (userName != CurrentUserName)
            {
                CurrentUserName = userName;
                CurrentUserNameChanged?.Invoke(this, new CurrentUserNameChangedEventArgs(userName));
            }
        }

        protected override void Dispose(bool disposeManaged)
        {
            if (disposeManaged)
            {
                _displayAreaProvider.Dispose();
                _host.Dispose();
            }

            base.Dispose(disposeManaged);
        }
    }
}
