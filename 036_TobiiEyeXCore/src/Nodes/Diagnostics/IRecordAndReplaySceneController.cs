using System.ComponentModel;

namespace Tobii.EyeX.Core.Nodes.Diagnostics
{
    /// <summary>
    /// The scene shown while a recording is replayed; the scene window shows and hides itself as
    /// IsSceneVisible changes.
    /// </summary>
    public interface IRecordAndReplaySceneController : INotifyPropertyChanged
    {
        bool IsSceneVisible { get; }
    }
}
