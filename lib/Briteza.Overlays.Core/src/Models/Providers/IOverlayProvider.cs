using Briteza.Overlays.Core.Models.Overlays;

namespace Briteza.Overlays.Core.Models.Providers
{
    public interface IOverlayProvider
    {
        Overlay Load(string filePath);
    }
}
