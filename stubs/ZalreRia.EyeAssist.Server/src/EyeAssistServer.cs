// Part of the replacement for the EyeAssist server program: hosts EyeAssistService at the client library's
// endpoint (ServerUtilities.ServiceAddress) with the client library's binding, so server and clients agree.
using System;
using System.ServiceModel;
using ZalreRia.EyeAssist.Client.Contracts;
using ZalreRia.EyeAssist.Client.Server;

namespace ZalreRia.EyeAssist.Server
{
    public sealed class EyeAssistServer : IDisposable
    {
        private readonly StreamDevice _device;
        private readonly ServiceHost _host;

        /// <summary>
        /// Throws when the endpoint cannot be opened, as when another server already serves.
        /// </summary>
        public EyeAssistServer(string settingsFile)
        {
            _device = StreamDevice.Open();
            Service = new EyeAssistService(settingsFile, _device);
            _host = new ServiceHost(Service);
            try
            {
                _host.AddServiceEndpoint(typeof(IEyeAssistService), ServerUtilities.CreateBinding(), ServerUtilities.ServiceAddress);
                _host.Open();
            }
            catch (Exception)
            {
                _host.Abort();
                if (_device != null)
                {
                    _device.Dispose();
                }

                throw;
            }
        }

        public EyeAssistService Service { get; private set; }

        public void Dispose()
        {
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
        }
    }
}
