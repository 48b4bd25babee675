namespace Tobii.Interaction
{
	using Tobii.Interaction.Model;

	/// <summary>
	/// Provides commands.
	/// </summary>
	public sealed class CommandProvider
	{
		private readonly InputCommandProvider _input;
		private readonly ProfileCommandProvider _profile;

		/// <summary>
		/// Gets a provider for commands with the input.* prefix.
		/// </summary>
		public InputCommandProvider Input => _input;

		/// <summary>
		/// Gets a provider for commands with the profile.* prefix.
		/// </summary>
		public ProfileCommandProvider Profile => _profile;

		/// <summary>
		/// Initializes a new instance of the <see cref="CommandProvider"/> class.
		/// </summary>
		/// <param name="context">Engine context.</param>
		public CommandProvider(Context context)
		{
			// Both providers share one context, so commands from either go over the same engine
			// connection.
			_input = new InputCommandProvider(context);
			_profile = new ProfileCommandProvider(context);
		}
	}
}
