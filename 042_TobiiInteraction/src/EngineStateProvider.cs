namespace Tobii.Interaction
{
	using System;
	using System.Threading.Tasks;
	using Tobii.Interaction.Framework;
	using Tobii.Interaction.Model;

	/// <summary>
	/// Provides access to the states in the engine.
	/// </summary>
	public class EngineStateProvider
	{
		/// <summary>
		/// Initializes a new instance of the <see cref="EngineStateProvider"/> class.
		/// </summary>
		/// <param name="context">A context object.</param>
		public EngineStateProvider(IContext context)
		{
			// States are read from the context on each call; the provider keeps no cached values.
			Context = context;
		}

		/// <summary>
		/// Convenience method for creating an EngineStateObserver of the
		/// specified type.
		/// </summary>
		/// <param name="statePath">State path.</param>
		/// <typeparam name="T">The type of the state.</typeparam>
		public EngineStateObserver<T> CreateStateObserver<T>(string statePath)
		{
			return new EngineStateObserver<T>(Context, statePath);
		}

		/// <summary>
		/// Gets the current state value of the specified type and path.
		///
		/// The state value is only valid if the tracker state
		/// is currently 'connected'.
		/// </summary>
		/// <param name="statePath">State path.</param>
		/// <typeparam name="T">The type of the state.</typeparam>
		/// <returns>The value of the engine state.</returns>
		public Task<EngineStateValue<T>> GetStateAsync<T>(string statePath)
		{
			return GetStateAsync(statePath, EngineStateObserver<T>.ExtractValueDefault);
		}

		/// <summary>
		/// Convenience method for creating an EngineStateObserver of
		/// the specified type.
		/// </summary>
		/// <returns>
		/// The screen bounds observer.
		/// </returns>
		public EngineStateObserver<Rectangle> CreateScreenBoundsObserver()
		{
			// Screen bounds, display size, device state, gaze tracking, presence and profile name
			// each use a fixed engine state path; renaming a path breaks both its observer and its
			// getter.
			return CreateStateObserver<Rectangle>("eyeTracking.screenBounds");
		}

		/// <summary>
		/// Gets the optional screen bounds state value.
		///
		/// The state value is only valid if the tracker state is
		/// currently 'connected'.
		/// </summary>
		/// <returns>The value of the engine state.</returns>
		public Task<EngineStateValue<Rectangle>> GetScreenBoundsAsync()
		{
			return GetStateAsync<Rectangle>("eyeTracking.screenBounds");
		}

		/// <summary>
		/// Convenience method for creating an EngineStateObserver of
		/// the specified type.
		/// </summary>
		/// <returns>
		/// The display size observer.
		/// </returns>
		public EngineStateObserver<Size> CreateDisplaySizeObserver()
		{
			return CreateStateObserver<Size>("eyeTracking.displaySize");
		}

		/// <summary>
		/// Gets the optional display size state value.
		///
		/// The state value is only valid if the tracker state is
		/// currently 'connected'.
		/// </summary>
		/// <returns>The value of the engine state.</returns>
		public Task<EngineStateValue<Size>> GetDisplaySizeAsync()
		{
			return GetStateAsync<Size>("eyeTracking.displaySize");
		}

		/// <summary>
		/// Create an observer of the state path 'eyeTracking.state'
		/// from which the device's state can be observed as state values of
		/// the type EyeTrackingDeviceStatus.
		/// </summary>
		/// <returns>
		/// The eye tracking device status observer.
		/// </returns>
		public EngineStateObserver<EyeTrackingDeviceStatus> CreateEyeTrackingDeviceStatusObserver()
		{
			return CreateStateObserver<EyeTrackingDeviceStatus>("eyeTracking.state");
		}

		/// <summary>
		/// Gets the EyeTrackingDeviceStatus state value of
		/// the state path 'eyeTracking.state'.
		///
		/// The state value is only valid if the tracker state is
		/// currently 'connected'.
		/// </summary>
		/// <returns>The value of the engine state.</returns>
		public Task<EngineStateValue<EyeTrackingDeviceStatus>> GetEyeTrackingDeviceStatusAsync()
		{
			return GetStateAsync<EyeTrackingDeviceStatus>("eyeTracking.state");
		}

		/// <summary>
		/// Creates an observer for the gaze tracking state.
		///
		/// You can subscribe to state update events through:
		/// EngineStateObserver.Changed.
		/// </summary>
		/// <returns>
		/// The gaze tracking status observer.
		/// </returns>
		public EngineStateObserver<GazeTracking> CreateGazeTrackingObserver()
		{
			return CreateStateObserver<GazeTracking>("status.gazeTracking");
		}

		/// <summary>
		/// Gets the value of the gaze tracking state.
		///
		/// The state value is only valid if the tracker state is
		/// currently 'connected'.
		/// </summary>
		/// <returns>The value of the engine state.</returns>
		public Task<EngineStateValue<GazeTracking>> GetGazeTrackingAsync()
		{
			return GetStateAsync<GazeTracking>("status.gazeTracking");
		}

		/// <summary>
		/// Creates an observer for the user presence state.
		///
		/// You can subscribe to state update events through:
		/// EngineStateObserver.Changed.
		/// </summary>
		/// <returns>
		/// The user presence observer.
		/// </returns>
		public EngineStateObserver<UserPresence> CreateUserPresenceObserver()
		{
			return CreateStateObserver<UserPresence>("userPresence");
		}

		/// <summary>
		/// Gets the value of the 'user presence' state.
		///
		/// The state value is only valid if the tracker state is
		/// currently 'connected'.
		/// </summary>
		/// <returns>The value of the engine state.</returns>
		public Task<EngineStateValue<UserPresence>> GetUserPresenceAsync()
		{
			return GetStateAsync<UserPresence>("userPresence");
		}

		/// <summary>
		/// Creates an observer for the state containing the name
		/// of the current active profile.
		///
		/// You can subscribe to state update events through:
		/// EngineStateObserver.Changed.
		/// </summary>
		/// <returns>
		/// the user profile observer.
		/// </returns>
		public EngineStateObserver<string> CreateUserProfileNameObserver()
		{
			return CreateStateObserver<string>("eyeTracking.currentprofile.name");
		}

		/// <summary>
		/// Gets the name of the current active profile.
		/// </summary>
		/// <returns>The value of the engine state.</returns>
		public Task<EngineStateValue<string>> GetUserProfileNameAsync()
		{
			return GetStateAsync<string>("eyeTracking.currentprofile.name");
		}

		/// <summary>
		/// Sets the EngineState value for a given state path.
		/// </summary>
		/// <param name="statePath">State path.</param>
		/// <param name="value">Value.</param>
		/// <typeparam name="T">Type of the data.</typeparam>
		/// <returns>The <see cref="Task"/> fires on success or error.</returns>
		public Task SetStateValueAsync<T>(string statePath, T value)
		{
			// The returned task reflects the engine's answer; no local observer value is updated
			// by this call.
			return Context.SetStateAsync(statePath, value);
		}

		protected IContext Context { get; private set; }

		protected Task<EngineStateValue<T>> GetStateAsync<T>(
			string statePath,
			Func<StateBag, string, EngineStateValue<T>> extractValueFunction)
		{
			return Context.GetStateAsync(statePath)
				.ContinueWith(
					task =>
					{
						// Cancelled or faulted reads yield an invalid value instead of a failed
						// task.
						if (task.IsCanceled || task.IsFaulted)
						{
							return EngineStateValue<T>.Invalid;
						}

						// The state bag is disposed once the value has been extracted, so
						// extractors must not keep it.
						using (var stateBag = task.Result)
						{
							return extractValueFunction(stateBag, statePath);
						}
					});
		}
	}
}
