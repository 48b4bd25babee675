/*
 * Sends one check-in request that announces the current session to the statistics server. The
 * constructor rejects a base URL ending in '/', because the request paths it is paired with all
 * start with '/'. It then wraps the URL, logger and network service in an APIConnection.
 * RegisterThisSession reads the application, machine, session and user identifiers from the
 * injected objects at call time and posts them as a SessionCheckin.
 */
namespace Tobii.Statistics.Client.Engine.APIServer
{
    using Tobii.Statistics.Client.Engine.APIServer.Calls.Session;
    using Tobii.Statistics.Client.Utils.Network;
    using System;
    using Tobii.Statistics.Client.Common.Infrastructure;

    public class BaserateClient
    {
        private readonly Utils.Network.APIConnection              _apiConnection;
        private readonly Common.Sessions.IApplicationInformation _applicationInformation;
        private readonly Common.Infrastructure.IMachineInformation _machineInformation;
        private readonly Utils.SessionManager                     _sessionManager;
        private readonly Common.Infrastructure.IUserInformation   _userInformation;
        private readonly Common.Infrastructure.ILogger            _logger;

        public BaserateClient(string                                     baseUrl,
                              Common.Infrastructure.ILogger              logger,
                              Common.Sessions.IApplicationInformation    applicationInformation,
                              Common.Infrastructure.IMachineInformation  machineInformation,
                              Utils.SessionManager                       sessionManager,
                              Common.Infrastructure.IUserInformation     userInformation,
                              Common.Infrastructure.INetworkService      networkService)
        {
            if (baseUrl.EndsWith("/"))
                throw new Exception("Base URL must not end with '/'");

            _apiConnection          = new Utils.Network.APIConnection(baseUrl, logger, networkService);
            _logger                 = logger;
            _applicationInformation = applicationInformation;
            _machineInformation     = machineInformation;
            _sessionManager         = sessionManager;
            _userInformation        = userInformation;
        }

        /// <summary>
        /// The Guids are converted with ToString(), and Version is passed as the long from
        /// IApplicationInformation. The result of Call, if any, is not examined here.
        /// </summary>
        public void RegisterThisSession()
        {
            _apiConnection.Call(new SessionCheckin()
            {
                Version = _applicationInformation.Version,
                App = _applicationInformation.Name,
                MachineID = _machineInformation.MachineID.ToString(),
                SessionID = _sessionManager.SessionID.ToString(),
                UserID = _userInformation.UserID.ToString()
            });
        }
    }
}
