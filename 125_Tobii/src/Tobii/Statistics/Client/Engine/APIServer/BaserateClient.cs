/*
 * Registers the running session with the statistics API server by sending one SessionCheckin call.
 * The constructor rejects a base URL ending in '/' and builds its own APIConnection; the
 * information providers and SessionManager are only stored. RegisterThisSession reads the app name
 * and version and the machine, session and user IDs at call time, turns the IDs into strings and
 * passes the command to that connection. UploadManager creates a fresh client for each
 * registration attempt and runs RegisterThisSession on a task.
 */
using Tobii.Statistics.Client.Common.Infrastructure;
using Tobii.Statistics.Client.Common.Sessions;
using Tobii.Statistics.Client.Engine.APIServer.Calls.Session;
using Tobii.Statistics.Client.Utils;
using Tobii.Statistics.Client.Utils.Network;


namespace Tobii.Statistics.Client.Engine.APIServer
{
    public class BaserateClient
    {
        private readonly APIConnection _apiConnection;
        private readonly IApplicationInformation _applicationInformation;
        private readonly IMachineInformation _machineInformation;
        private readonly SessionManager _sessionManager;
        private readonly IUserInformation _userInformation;
        private readonly ILogger _logger;

        /// <summary>
        /// Create base rate connection helper.
        /// </summary>
        /// <param name="baseUrl">base url, must not end with trailing slash.</param>
        /// <param name="logger"></param>
        /// <param name="applicationInformation"></param>
        /// <param name="machineInformation"></param>
        /// <param name="sessionManager"></param>
        /// <param name="userInformation"></param>
        /// <param name="networkService"></param>
        public BaserateClient(string baseUrl, ILogger logger, IApplicationInformation applicationInformation, IMachineInformation machineInformation, SessionManager sessionManager, IUserInformation userInformation, INetworkService networkService)
        {
            // Every call path given to BaseOutgoing begins with '/', so a base such as "host/api/"
            // is refused here; a null baseUrl throws NullReferenceException instead.
            if (baseUrl.EndsWith("/"))
                throw new System.Exception("Base URL must not end with '/'");
            _apiConnection = new APIConnection(baseUrl, logger, networkService);
            _logger = logger;
            _applicationInformation = applicationInformation;
            _machineInformation = machineInformation;
            _sessionManager = sessionManager;
            _userInformation = userInformation;
        }


        /// <summary>
        /// Registers this session with API server.
        /// </summary>
        public void RegisterThisSession()
        {
                var command = new SessionCheckin();
                command.Version = _applicationInformation.Version;
                command.App = _applicationInformation.Name;
                command.MachineID = _machineInformation.MachineID.ToString();
                // SessionID is read when this method runs, not when the client is built, so it
                // reflects the SessionManager's current session.
                command.SessionID = _sessionManager.SessionID.ToString();
                command.UserID = _userInformation.UserID.ToString();

                // Nothing from the call comes back to the caller.
                _apiConnection.Call(command);
        }
    }
}
