using Microsoft.VisualStudio.Threading;

namespace Tobii.EyeX.Interaction.Core.FeatureToggling
{
    /// <summary>
    /// INotifiableRunnableState should be used instead of standard property accessors.
    /// </summary>
    public interface INotifiableRunnableState
    {
        bool Enabled { get; }
        event AsyncEventHandler EnabledChanged;
    }
}
