/*
 * Creates IScreenDimmer instances, which are disposable.
 */
namespace Tobii.Experience.Streaming.Domain.Actions
{
    public interface IScreenDimmerFactory
    {
        IScreenDimmer Create();
    }
}
