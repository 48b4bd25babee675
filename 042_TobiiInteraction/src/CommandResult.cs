namespace Tobii.Interaction
{
	using Tobii.Interaction.Framework;

	/// <summary>
	/// Object oriented representation of a command result.
	/// </summary>
	public sealed class CommandResult
	{
		/// <summary>
		/// The result contains an error message if the command failed. Otherwise it will be null or empty.
		/// </summary>
		public string ErrorMessage;

		/// <summary>
		/// The result code of the command.
		/// </summary>
		public ResultCode ResultCode;
	}
}
