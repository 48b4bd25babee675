namespace Tobii.EyeX.Interaction.Foundation.Applications
{
    /// <summary>
    /// Starts the troubleshooter that the settings select, for the connected device type.
    /// </summary>
    public interface ITroubleshootStarter : IApplicationStarter
    {
    }
}
