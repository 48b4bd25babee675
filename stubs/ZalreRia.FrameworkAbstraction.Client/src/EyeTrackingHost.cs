// Stands in for the eye-tracking framework client's connection to its host (see HostManager.cs).
using ZalreRia.FrameworkAbstraction.Client.Proxies.EyeTracking.Configuration;
using ZalreRia.FrameworkAbstraction.Client.Wpf;

namespace ZalreRia.FrameworkAbstraction.Client
{
    public sealed class EyeTrackingHost
    {
        public EyeTrackingHost(IConfiguration configuration, WpfPropertiesController wpfPropertiesController)
        {
            Configuration = configuration;
            WpfPropertiesController = wpfPropertiesController;
        }

        public IConfiguration Configuration { get; private set; }

        public WpfPropertiesController WpfPropertiesController { get; private set; }
    }
}
