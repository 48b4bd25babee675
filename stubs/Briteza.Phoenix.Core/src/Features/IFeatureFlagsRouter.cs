// Stands in for the host app's feature-flag router (the host is not in the tree). The overlay module only keeps it.
namespace Briteza.Phoenix.Core.Features
{
    public interface IFeatureFlagsRouter
    {
    }

    public class FeatureFlagsRouter : IFeatureFlagsRouter
    {
    }
}
