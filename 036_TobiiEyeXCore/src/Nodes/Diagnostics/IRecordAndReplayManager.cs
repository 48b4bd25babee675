namespace Tobii.EyeX.Core.Nodes.Diagnostics
{
    /// <summary>
    /// The record-and-replay service: the commands that drive it and the signals the nodes follow.
    /// </summary>
    public interface IRecordAndReplayManager : IRecordAndReplayController, IRecordAndReplaySignaller
    {
    }
}
