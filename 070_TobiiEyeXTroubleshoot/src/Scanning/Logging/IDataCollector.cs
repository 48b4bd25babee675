namespace Tobii.EyeX.Troubleshoot.Scanning.Logging
{
    /// <summary>
    /// Used to harvest log files for a number of analysers.
    /// </summary>
    public interface IDataCollector
    {
        void Harvest(string outputFolder, IReporter logger);
    }
}
