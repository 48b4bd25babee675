/*
 * Creates IBlurScreen instances so callers need not know the concrete overlay type.
 */
namespace Tobii.Experience.Streaming.Domain.Actions
{
    public interface IBlurScreenFactory
    {
        IBlurScreen Create();
    }
}
