/*
 * Creates IFoveatedScreen instances, so callers do not see which concrete overlay is built.
 */
namespace Tobii.Experience.Streaming.Domain.Actions
{
    public interface IFoveatedScreenFactory
    {
        IFoveatedScreen Create();
    }
}
