using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using Tobii.EyeX.Client;
using Tobii.Interaction.Client;
using Tobii.Interaction.Framework;
using Tobii.Interaction.Model;
using Environment = Tobii.EyeX.Client.Environment;

namespace EyeXFramework
{
    /// <summary>
    /// An application's connection to the engine over the client library: one context, the engine states the
    /// application reads, kept current, and the engine's configuration tools.
    /// </summary>
    public class EyeXHost : IDisposable
    {
        private readonly ManualResetEventSlim _connected = new ManualResetEventSlim();
        private Environment _environment;
        private Context _context;

        public EyeXHost()
        {
            UserProfiles = EyeXEngineStateValue<string[]>.Invalid;
            EyeTrackingDeviceStatus = EyeXEngineStateValue<EyeTrackingDeviceStatus>.Invalid;
            UserProfileName = EyeXEngineStateValue<string>.Invalid;
        }

        /// <summary>
        /// The names of the user profiles.
        /// </summary>
        public EyeXEngineStateValue<string[]> UserProfiles { get; private set; }

        public EyeXEngineStateValue<EyeTrackingDeviceStatus> EyeTrackingDeviceStatus { get; private set; }

        /// <summary>
        /// The name of the current user profile.
        /// </summary>
        public EyeXEngineStateValue<string> UserProfileName { get; private set; }

        /// <summary>
        /// The context, once started.
        /// </summary>
        public Context Context => _context;

        /// <summary>
        /// Raised (on the engine's thread) when a state the host keeps has changed.
        /// </summary>
        public event EventHandler StateChanged;

        public void Start()
        {
            _environment = Environment.Initialize();
            _context = new Context(false);
            _context.ConnectionStateChanged += OnConnectionStateChanged;
            foreach (var path in new[] { StatePaths.EyeTrackingProfiles, StatePaths.EyeTrackingState, StatePaths.EyeTrackingCurrentProfileName })
            {
                _context.RegisterStateChangedHandler(path, OnStateChanged);
            }
            _context.EnableConnection();
        }

        public bool WaitUntilConnected(TimeSpan timeout)
        {
            return _connected.Wait(timeout);
        }

        public void LaunchConfigurationTool(ConfigurationTool configurationTool, AsyncDataHandler completionHandler = null)
        {
            _context.LaunchConfigurationTool(configurationTool, completionHandler);
        }

        public void LaunchProfileCreation()
        {
            LaunchConfigurationTool(ConfigurationTool.CreateNewProfile);
        }

        public void LaunchRecalibration()
        {
            LaunchConfigurationTool(ConfigurationTool.Recalibrate);
        }

        public void LaunchDisplaySetup()
        {
            LaunchConfigurationTool(ConfigurationTool.SetupDisplay);
        }

        private void OnConnectionStateChanged(object sender, ConnectionStateChangedEventArgs e)
        {
            if (e.State != ConnectionState.Connected)
            {
                _connected.Reset();
                return;
            }

            // The state-changed handlers hear of changes only: the current values are asked for on connecting.
            _context.GetStateAsync(StatePaths.EyeTrackingProfiles, OnStateChanged);
            _context.GetStateAsync(StatePaths.EyeTrackingState, OnStateChanged);
            _context.GetStateAsync(StatePaths.EyeTrackingCurrentProfileName, OnStateChanged);
            _connected.Set();
        }

        private void OnStateChanged(IAsyncData data)
        {
            var state = data.GetDataAs<StateBag>();
            if (state == null)
            {
                return;
            }

            switch (state.StatePath)
            {
                case StatePaths.EyeTrackingProfiles:
                    IEnumerable<string> profiles;
                    UserProfiles = state.TryGetStateValueAsEnumerable(out profiles, StatePaths.EyeTrackingProfiles)
                        ? new EyeXEngineStateValue<string[]>(profiles.ToArray())
                        : EyeXEngineStateValue<string[]>.Invalid;
                    break;
                case StatePaths.EyeTrackingState:
                    EyeTrackingDeviceStatus status;
                    EyeTrackingDeviceStatus = state.TryGetStateValue(out status, StatePaths.EyeTrackingState)
                        ? new EyeXEngineStateValue<EyeTrackingDeviceStatus>(status)
                        : EyeXEngineStateValue<EyeTrackingDeviceStatus>.Invalid;
                    break;
                case StatePaths.EyeTrackingCurrentProfileName:
                    string name;
                    UserProfileName = state.TryGetStateValue(out name, StatePaths.EyeTrackingCurrentProfileName)
                        ? new EyeXEngineStateValue<string>(name)
                        : EyeXEngineStateValue<string>.Invalid;
                    break;
                default:
                    return;
            }

            StateChanged?.Invoke(this, EventArgs.Empty);
        }

        public void Dispose()
        {
            if (_context != null)
            {
                _context.Shutdown();
                _context.Dispose();
                _context = null;
            }

            _environment?.Dispose();
            _environment = null;
        }
    }
}
