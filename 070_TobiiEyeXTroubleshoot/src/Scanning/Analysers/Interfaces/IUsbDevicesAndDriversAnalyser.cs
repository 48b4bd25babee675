/*
 * Analyser contract adding an eye tracker presence check and log location.
 */
namespace Tobii.EyeX.Troubleshoot.Scanning.Analysers.Interfaces
{
    public interface IUsbDevicesAndDriversAnalyser : IComponentAnalyser
    {
        bool IsAnyEyeTrackerConnected();

        string SetupApiLogFileLocation { get; }
    }
}
