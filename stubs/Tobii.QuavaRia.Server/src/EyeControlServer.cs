// Part of the replacement for the Tec server program: hosts EyeControlService at the endpoint of the client
// configuration (PathsAndConstants.ClientAppConfig), so server and clients agree on binding and address, and
// holds the named semaphore that tells starting clients the server is ready.
using System;
using System.Configuration;
using System.ServiceModel;
using System.Threading;
using System.Windows;
using Tobii.QuavaRia.Common;
using Tobii.QuavaRia.Common.ServiceBase;
using Tobii.QuavaRia.Common.ServiceContracts;

namespace Tobii.QuavaRia.Server
{
    public sealed class EyeControlServer : IDisposable
    {
        private readonly Semaphore _ready;
        private readonly StreamDevice _device;
        private readonly ServiceHost _host;

        public EyeControlServer(string clientConfigurationFile, Size desktopSize)
        {
            _ready = new Semaphore(0, 1, PathsAndConstants.ServerExecutable);
            var configuration = ConfigurationManager.OpenMappedExeConfiguration(new ExeConfigurationFileMap { ExeConfigFilename = clientConfigurationFile }, ConfigurationUserLevel.None);
            var helper = new ServiceModelConfigHelper(configuration);
            var endpoint = helper.GetClientEndpoint(typeof(IEyeControlService));
            if (endpoint == null)
            {
                throw new EndpointNotFoundException("No endpoint for IEyeControlService in " + clientConfigurationFile + ".");
            }

            _device = StreamDevice.Open();
            Service = new EyeControlService(_device, desktopSize);
            _host = new ServiceHost(Service);
            _host.AddServiceEndpoint(typeof(IEyeControlService), helper.GetClientBinding(endpoint), helper.GetClientEndpointAddress(endpoint).Uri);
            _host.Open();
            Address = endpoint.Address;
            _ready.Release();
        }

        public EyeControlService Service { get; private set; }

        public Uri Address { get; private set; }

        public void Dispose()
        {
            _ready.WaitOne(0);
            Service.ShutDown();
            try
            {
                _host.Close(TimeSpan.FromSeconds(5));
            }
            catch (Exception)
            {
                _host.Abort();
            }

            if (_device != null)
            {
                _device.Dispose();
            }

            _ready.Dispose();
        }
    }
}
