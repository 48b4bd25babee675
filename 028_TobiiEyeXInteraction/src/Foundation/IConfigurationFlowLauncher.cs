using System.Threading.Tasks;
using Tobii.Interaction.Framework;

namespace Tobii.EyeX.Interaction.Foundation
{
	/// <summary>
	/// Provides methods for launching the configuration flows asynchronously.
	/// </summary>
	public interface IConfigurationFlowLauncher
	{
		/// <summary>
		/// Launches a given configuration flow asynchronously.
		/// </summary>
		/// <param name="configurationTool">The configuration tool to launch.</param>
		/// <returns>The result of launching the configuration flow.</returns>
		Task LaunchConfigurationFlow(ConfigurationTool configurationTool);
	}
}
