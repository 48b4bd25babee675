namespace Tobii.EyeX.Troubleshoot.Scanning.Analysers.Interfaces
{
    public interface IInteractionEngineAnalyser : IComponentAnalyser
    {
    }
}
