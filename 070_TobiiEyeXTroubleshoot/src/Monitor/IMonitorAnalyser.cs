using Tobii.EyeX.Troubleshoot.Scanning.Analysers.Interfaces;

namespace Tobii.EyeX.Troubleshoot.Monitor
{
    public interface IMonitorAnalyser : IComponentAnalyser
    {
    }
}
