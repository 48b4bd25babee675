/*
 * Two commands that pause and resume the device and return no result.
 */
namespace Tobii.Experience.Streaming.Domain.CommandInterfaces.PauseResumeDevice
{
    public interface IPauseResumeActions
    {
        void PauseDevice();
        void ResumeDevice();
    }
}
