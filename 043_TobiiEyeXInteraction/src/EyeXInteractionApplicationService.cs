/*
 * Hosts a WCF service on a local named pipe so other processes can talk to EyeX Interaction. Start
 * creates a ServiceHost at the pipe base address and opens it. WCF calls the static Configure
 * method by convention to add the service's endpoint and behaviors. If opening fails, the error is
 * logged as a warning and not rethrown.
 */
using System;
using System.ServiceModel;
using System.ServiceModel.Channels;
using System.ServiceModel.Description;
using log4net;
using Tobii.Experience.Logging.Abstractions;
using Tobii.EyeX.Common;

namespace Tobii.EyeX.Interaction
{
    /// <summary>
    /// Exposes a wcf service for external consumers to communicate with EyeX Interaction.
    /// </summary>
    public class EyeXInteractionApplicationService : IEyeXInteractionApplicationService
    {
        public static void Configure(ServiceConfiguration config)
        {
            config.AddServiceEndpoint(typeof(IEyeXInteractionApplicationService), new NetNamedPipeBinding(), "ApplicationService");
            config.Description.Behaviors.Add(new ServiceDebugBehavior { IncludeExceptionDetailInFaults = true });
        }

        public void LaunchTutorial()
        {
        }

        public static void Start()
        {
            var hostNameUri = new Uri("net.pipe://localhost/EyeXInteraction");

            var serviceHost = new ServiceHost(typeof(EyeXInteractionApplicationService), hostNameUri);
            try
            {
                serviceHost.Open();
            }
            catch (Exception exception)
            {
                // Swallowing the exception lets startup continue without the service.
                typeof(EyeXInteractionApplicationService).LogWarning("Error hosting EyeX Interaction Application Service" + exception);
            }
        }
    }
    
}
