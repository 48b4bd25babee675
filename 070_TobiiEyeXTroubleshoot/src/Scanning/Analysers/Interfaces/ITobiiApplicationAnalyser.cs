namespace Tobii.EyeX.Troubleshoot.Scanning.Analysers.Interfaces
{
    public interface ITobiiApplicationAnalyser : IComponentAnalyser
    {
    }
}
