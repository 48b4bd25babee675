using Tobii.Experience.Streaming.Domain.Streams.Windows.PowerStatus;

namespace Tobii.Experience.Streaming.Domain.Windows
{
    /// <summary>
    /// Reads the system's power source and battery level; false when it cannot be read.
    /// </summary>
    public interface IPowerStatusUtils
    {
        bool GetSystemPowerStatus(out PowerStatus powerStatus);
    }
}
