using System;
using System.Runtime.InteropServices;
using System.Threading;
using System.Threading.Tasks;

using Tobii.EyeX.Common.Extensions;
using Tobii.EyeX.Common.Utils;
using Tobii.EyeX.Framework;
using Tobii.EyeX.Interaction.Core.Constraints;
using Tobii.EyeX.Interaction.Core.Settings.AvailabilityControl;
using Tobii.EyeX.Interaction.Core.Utils;
using Tobii.EyeX.Interaction.Foundation.States;
using Tobii.EyeX.Interaction.Settings.AvailabilityControl;
using Tobii.EyeX.Interaction.Settings.Configuration;
using Tobii.EyeX.Model;

using Tobii.EyeX.Interaction.Settings.Framework;

namespace Tobii.EyeX.Interaction.Modules.Presence
{
    public interface IPresenceAggregator
    {
        event EventHandler<UserPresence> AggregatedPresence;
        event EventHandler ReceivedInput;
        event EventHandler InputIndicateUserIsIdle;
    }

    /// <summary>
    /// Aggregates presence info from raw inputs.
    /// </summary>
    public class PresenceAggregator : IPresenceAggregator
    {
        //interval for timer to check for user presence
        private int InputPresentToAbsentTime;
        private int CheckInputIntervalMs;

        // EyeX
        private readonly IContext _context;
        private readonly IAvailabilityController _availabilityController;
        private readonly IUserSettings _userSettings;

        // Event handler
        private readonly object _aggregatorLock = new object();
        private readonly ThrottledInvoker _delayedChecklastUserInput = new ThrottledInvoker();
        private readonly ThrottledInvoker _delayToTurnOffLoveland = new ThrottledInvoker();

        // Internal tracking of the presence aggregator
        private uint _lastUserInputTimestampMs;
        private bool _isSubscribedToTracker = false;
        private bool _LITEisConnected = false;
        private UserPresence _currentAggregatedPresenceState = UserPresence.Unknown;
        private PresenceManager _presenceManager;
        private bool _isLovelandTerminated;

        #region events

        public event EventHandler ReceivedInput = delegate { };
        public event EventHandler InputIndicateUserIsIdle = delegate { };

        /// <summary>
        /// Event triggered when an aggregate presence has been formed. 
        /// The first new subscriber will immediately receive an event with the current aggregate state.
        /// </summary>
        public event EventHandler<UserPresence> AggregatedPresence
        {
            add { AddSubscriber(ref _aggregatedPresence, value); }
            remove { RemoveSubscriber(ref _aggregatedPresence, value); }
        }

        private event EventHandler<UserPresence> _aggregatedPresence = delegate { };

        #endregion

        public PresenceAggregator(IContext context, 
                                  IAvailabilityController availabilityController,
                                  IUserSettings userSettings)
        {
            _context = context;
            _availabilityController = availabilityController;
            _userSettings = userSettings;
        }

        private UserPresence CurrentAggregatedPresenceState
        {
            get { return _currentAggregatedPresenceState; }
            set
            {
                // Re-setting the same value returns early, so subscribers only hear about real
                // changes and the countdown below is not restarted.
                if (value == _currentAggregatedPresenceState)
                    return;
                
                _currentAggregatedPresenceState = value;

                if (_LITEisConnected)
                {
                    if (_currentAggregatedPresenceState == UserPresence.NotPresent)
                    {
                        // The timeout setting is in seconds and the invoker takes milliseconds, so
                        // a value of 30 gives 30000 ms.
                        _delayToTurnOffLoveland.Trigger(OnTurnOffLoveland, _userSettings.Presence.TurnOffLovelandTimeoutS * 1000);
                        this.LogDebug("Countdown to turn off Loveland started");
                    }
                    else if(_currentAggregatedPresenceState == UserPresence.Present || _currentAggregatedPresenceState == UserPresence.Unknown)
                    {
                        // Both Present and Unknown cancel a pending turn-off, so only a continuous
                        // NotPresent period lets it fire.
                        _delayToTurnOffLoveland.Reset();
                        this.LogDebug("Countdown to turn off Loveland reseted");
                    }
                }

                foreach (EventHandler<UserPresence> eventHandler in _aggregatedPresence.GetInvocationList())
                {
                    // Each handler is started asynchronously because this setter runs under
                    // _aggregatorLock, so a slow subscriber cannot hold up the input check loop.
                    eventHandler?.BeginInvoke(this, _currentAggregatedPresenceState, null, null);
                }
            }
        }


        /// <summary>
        /// This runs from the throttled invoker's callback rather than the caller's thread, so it
        /// takes the lock like the other entry points.
        /// </summary>
        private void OnTurnOffLoveland()
        {
            lock (_aggregatorLock)
            {
                SubscribeToTrackerPresence(false);
                _isLovelandTerminated = true;
                this.LogDebug(string.Format("Loveland is turned off after {0} seconds timeout", _userSettings.Presence.TurnOffLovelandTimeoutS));
            }
        }

        private void RemoveSubscriber(ref EventHandler<UserPresence> eventHandler, EventHandler<UserPresence> unsubscriber)
        {
            lock (_aggregatorLock)
            {
                eventHandler = (EventHandler<UserPresence>)Delegate.Remove(eventHandler, unsubscriber);

                UpdateStop();
            }
        }

        private void AddSubscriber(ref EventHandler<UserPresence> eventHandler, EventHandler<UserPresence> subscriber)
        {
            lock (_aggregatorLock)
            {
                eventHandler = (EventHandler<UserPresence>)Delegate.Combine(eventHandler, subscriber);

                UpdateRun();
            }

            // Immediately trigger an event with the latest state for the new subscriber
            subscriber.BeginInvoke(this, CurrentAggregatedPresenceState, null, null);
        }

        private void UpdateStop()
        {
            // The event field always holds the no-op delegate it was created with, so a count of 1
            // means no real subscriber is left and the aggregator stops.
            if (_aggregatedPresence.GetInvocationList().Length == 1) // we only have the default subscriber left
                Stop();
        }

        private void UpdateRun()
        {
            // A count of 2 means the no-op plus the first real subscriber, so Run starts only
            // once, on the first subscription and not on later ones.
            if (_aggregatedPresence.GetInvocationList().Length == 2) // we only have the new and default subscribers
                Run();
        }

        private void Run()
        {
            this.LogDebug("Starting presence aggregator.");

            _isLovelandTerminated = false;
            _availabilityController.Subscribe(typeof(IsEyeXLiteConnected), OnConstraintLevelChanged);
            // Reads the current constraint level once, so the LITE flag is set before the first
            // input check instead of waiting for a change notification.
            OnConstraintLevelChanged(null);
            
            // Run seeds the timestamp with the current tick count so the user is not considered
            // idle on the very first check.
            _lastUserInputTimestampMs =  (uint) Environment.TickCount;

            _userSettings.SettingsUpdated += OnUserSettingsUpdated;

            OnUserSettingsUpdated(this, null);

            SubscribeToTrackerPresence(true);

            OnCheckUserInput();
        }

        private void Stop()
        {
            _userSettings.SettingsUpdated -= OnUserSettingsUpdated;
            _availabilityController.Unsubscribe(typeof(IsEyeXLiteConnected), OnConstraintLevelChanged);
            SubscribeToTrackerPresence(false);

            _delayedChecklastUserInput.Reset();

            this.LogDebug("Stopped presence aggregator.");
        }

        private void OnUserSettingsUpdated(object sender, SettingsUpdatedEventArgs settingsUpdatedEventArgs)
        {
            InputPresentToAbsentTime = _userSettings.Presence.PresenceAggregator.InputPresentToAbsentMs;
            CheckInputIntervalMs = _userSettings.Presence.PresenceAggregator.CheckInputIntervalMs;
        }

        private void OnConstraintLevelChanged(ConstraintChangedEventArgs constraintChangedEventArgs)
        {
            var status = _availabilityController.GetConstraintLevel(typeof(IsEyeXLiteConnected));
            // Only Level0 counts as connected. A missing level leaves the flag false.
            this._LITEisConnected = status.HasValue &&  status.Value == ConstraintLevel.Level0;
        }

        private void OnCheckUserInput()
        {
            lock (_aggregatorLock)
            {
                uint currentInputTimeTicks = GetCurrentInputTimeTicks();

                // GetCurrentInputTimeTicks returns 0 when the Win32 call fails, so 0 never counts
                // as new input and the code falls through to the idle check.
                if (currentInputTimeTicks != 0 && (int)(currentInputTimeTicks - _lastUserInputTimestampMs) > 0) //there was presence
                {
                    _isLovelandTerminated = false;
                    // While keyboard or mouse input shows the user is present and the LITE tracker
                    // is connected, its presence stream is not needed, so it is stopped.
                    if (_LITEisConnected && _isSubscribedToTracker)
                    {
                        this.LogDebug("Turning off presence stream");
                        SubscribeToTrackerPresence(false);
                    }
                    _lastUserInputTimestampMs = currentInputTimeTicks;
                    CurrentAggregatedPresenceState = UserPresence.Present;
                    this.ReceivedInput(this, null);
                }
                else if(IsUserIdle())
                {
                    // The stream is restarted on idle only if the turn-off timeout has not ended
                    // it. That flag is cleared again by new input or by Run.
                    if (_LITEisConnected && !_isSubscribedToTracker && !_isLovelandTerminated)
                    {
                        this.LogDebug("Starting presence stream");
                        SubscribeToTrackerPresence(true);
                    }
                    InputIndicateUserIsIdle(this, null);
                    if (_presenceManager != null)
                    {
                        // On each idle pass the tracker's latest value is applied again, so the
                        // state follows the tracker even when no Changed event arrives.
                        OnPresenceChanged(null, _presenceManager.CurrentValue);
                    }
                }
                
                // The check reschedules itself on every pass, which keeps the loop running until
                // Stop resets this invoker.
                _delayedChecklastUserInput.Trigger(OnCheckUserInput, CheckInputIntervalMs, TriggerMethod.Throttle);
            }
        }

        private void OnPresenceChanged(object sender, EngineStateValue<UserPresence> e)
        {
            lock (_aggregatorLock)
            {

                // A null or invalid tracker value is ignored and the previous aggregated state is
                // kept.
                if (e == null || !e.IsValid)
                {
                    return;
                }

                CurrentAggregatedPresenceState = e.Value;
            }
        }

        private void SubscribeToTrackerPresence(bool subscribeToPresence)
        {
            // Repeated requests for the current subscription state do nothing, so callers can ask
            // freely.
            if (subscribeToPresence == _isSubscribedToTracker)
                return;

            _isSubscribedToTracker = subscribeToPresence;
            if (_isSubscribedToTracker)
            {
                if (_presenceManager == null)
                {
                    // The manager is created once and reused across later resubscriptions until it
                    // is disposed below.
                    _presenceManager = new PresenceManager(_context); //On init of presence, we shall trigger unknown
                }
                _presenceManager.Changed += OnPresenceChanged;
            }
            else
            {
                if ( _presenceManager == null)
                    return;

                _presenceManager.Changed -= OnPresenceChanged;
                // We want to call Dispose() on PresenceManager so we unsubscribe correctly from the
                // in the eye engine. Do this async since we do not care to wait for it to complete and
                // to avoid deadlocks.
                    
                if(_LITEisConnected)
                {
                    // If the 20 ms token fires before disposal finishes, the registered callback
                    // logs a warning.
                    var tokenSrc = new CancellationTokenSource(20);

                    CancellationTokenRegistration cts = tokenSrc.Token.Register( () => { this.LogWarning("Failed to dispose presence manager."); });

                    var manager = _presenceManager;
                    _presenceManager = null;
                    Task.Run(() =>
                    {
                        manager?.Dispose();
                        // Disposing the registration after Dispose succeeds keeps the timeout
                        // callback from also firing for this disposal.
                        cts.Dispose();
                    });
                }
            }
        }

        /// <summary>
        /// Checks whether enough time has passed since the last user input to consider the user idle
        /// </summary>
        /// <returns>true if the user is idle, otherwise false.</returns>
        private bool IsUserIdle()
        {
            // Difference between Environment.TickCount and last user input timestamp can be a negative
            //  value. This can happen when TickCount wraps because it is > 24 days. Therefore, it is 
            //  important to cast to uint, which will not wrap to a negative value, when subtracting 
            //  since it makes it wrap to a large positive value and it's suitable here.
            return (uint)(Environment.TickCount - _lastUserInputTimestampMs) >= InputPresentToAbsentTime; 
        }

        /// <summary>
        /// Gets the tick count of the last user input using pinvoke
        /// </summary>
        /// <returns>Tick count when the last user input was detected, or 0 if it could not be retrieved</returns>
        private uint GetCurrentInputTimeTicks()
        {
            var inputInfo = new LASTINPUTINFO();
            // GetLastInputInfo requires CbSize to be set to the struct size before the call.
            inputInfo.CbSize = (uint)Marshal.SizeOf(inputInfo);

            if (GetLastInputInfo(ref inputInfo))
            {
                return inputInfo.DwTime; // Time when last input was detected
            }
            return 0;
        }

        /// <summary>
        /// Pinvoke call to get last input time
        /// </summary>
        /// <param name="plii">Last input info object</param>
        /// <returns>true if last input was retrieved successfully, otherwise false.</returns>
        [DllImport("User32.dll")]
        static extern bool GetLastInputInfo(ref LASTINPUTINFO plii);


        internal struct LASTINPUTINFO
        {
            public uint CbSize;
            public uint DwTime;
        }
    }
}
