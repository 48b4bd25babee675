namespace Tobii.Interaction
{
	using System.Threading.Tasks;
	using Tobii.Interaction.Model;

	/// <summary>
	/// Object oriented wrapper for command.profile methods
	/// </summary>
	public sealed class ProfileCommandProvider
	{
		private readonly Context _context;

		/// <summary>
		/// Internal so that only CommandProvider creates it, sharing the host's context.
		/// </summary>
		internal ProfileCommandProvider(Context context)
		{
			_context = context;
		}

		/// <summary>
		/// Sets a profile, given a name, to be the current active profile.
		///
		/// If profile does not already exists the profile is created,
		/// in which case the profile is not saved to disk until any changes have
		/// been made through one of:
		///  set_calibration_data
		/// or until the profile is set to be the current active profile.
		/// </summary>
		/// <param name="profileName">Profile name.</param>
		/// <returns>
		/// The <see cref="Task" />.
		/// </returns>
		public Task SetCurrentAsync(string profileName)
		{
			// The task completes only when the engine reports the command result through the
			// handler from HandleCommandResult, not when the request is sent.
			return new TaskCompletionSource<AsyncData>()
				.Work(t => _context.SetCurrentProfileAsync(profileName, t.HandleCommandResult()));
		}

		/// <summary>
		/// Sets calibration data of an existing profile in an atomic operation.
		///
		/// If setting calibration data would change the current profile
		/// all pertinent resources, including affected trackers, would be
		/// changed as required.
		/// </summary>
		/// <param name="profileName">Profile name.</param>
		/// <param name="trackerUri">Tracker URI.</param>
		/// <param name="timestamp">User defined string value.</param>
		/// <param name="numOfCalibrationPoints">The Number of points computed in the calibration.</param>
		/// <param name="data">Calibration data.</param>
		/// <returns>The <see cref="Task"/>.</returns>
		public Task SetCalibrationDataAsync(
			string profileName,
			System.Uri trackerUri,
			string timestamp,
			int numOfCalibrationPoints,
			byte[] data)
		{
			// The byte array is passed through as given; profile name and tracker URI must name an
			// existing profile and tracker on the engine.
			return new TaskCompletionSource<AsyncData>()
				.Work(
					t => _context.SetProfileCalibrationDataAsync(
						profileName,
						trackerUri,
						timestamp,
						numOfCalibrationPoints,
						data,
						t.HandleCommandResult()));
		}

		/// <summary>
		/// Creates a new profile with the specified three levels
		/// of Tobii profiles, i.e., factory profile, default installed profile and user profile.
		///
		/// The precedence model for resolving profile overrides is:
		/// 	GLOBAL > USER > DEFAULT_INSTALLED > FACTORY
		/// meaning, given the creation of new user profile:
		/// 	GLOBAL	> [new] USER > DEFAULT_INSTALLED > FACTORY
		/// will result in any GLOBAL profile overriding the new USER profile.
		///
		/// Profile names must be six or more characters and less than 64 in length.
		/// </summary>
		/// <param name="profileName">Profile name.</param>
		/// <returns>The <see cref="Task"/>.</returns>
		public Task CreateAsync(string profileName)
		{
			// Name length rules are enforced by the engine, so a name outside six to 63 characters
			// surfaces as a failed task rather than an argument exception here.
			return new TaskCompletionSource<AsyncData>()
				.Work(t => _context.CreateProfileAsync(profileName, t.HandleCommandResult()));
		}

		/// <summary>
		/// Deletes a profile with the given name.
		/// </summary>
		/// <param name="profileName">Profile name.</param>
		/// <returns>The <see cref="Task"/>.</returns>
		public Task DeleteAsync(string profileName)
		{
			// Each provider method creates a fresh completion source, so concurrent commands never
			// share a task.
			return new TaskCompletionSource<AsyncData>()
				.Work(t => _context.DeleteProfileAsync(profileName, t.HandleCommandResult()));
		}

		/// <summary>
		/// Renames a profile with the given current and new names.
		/// </summary>
		/// <param name="oldProfileName">The current profile name.</param>
		/// <param name="profileName">The new profile name.</param>
		/// <returns>The <see cref="Task" />.</returns>
		public Task RenameAsync(string oldProfileName, string profileName)
		{
			// Both names go to the engine in one command; the order is old name first, then new
			// name.
			return new TaskCompletionSource<AsyncData>()
				.Work(t => _context.RenameProfileAsync(oldProfileName, profileName, t.HandleCommandResult()));
		}
	}
}
