namespace Tobii.EyeX.Troubleshoot.Scanning.Analysers.Interfaces
{
    public interface IStreamEngineAnalyser : IComponentAnalyser
    {
    }
}
