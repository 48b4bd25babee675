/*
 * Builds an API connection for one base URL and sends a checkin upload reporting the application's
 * name and version plus the machine, session and user IDs. All dependencies are captured once in
 * the constructor, and RegisterThisSession reads their current values on every call.
 */
using System;
using Tobii.Statistics.Client.Common.Infrastructure;
using Tobii.Statistics.Client.Common.Sessions;
using Tobii.Statistics.Client.Engine.APIServer.Calls.Upload;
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

		public BaserateClient(
			string baseUrl,
			ILogger logger,
			IApplicationInformation applicationInformation,
			IMachineInformation machineInformation,
			SessionManager sessionManager,
			IUserInformation userInformation)
		{
			// A base ending in '/' throws, since call paths such as "/upload/checkin" already
			// begin with '/'.
			if (baseUrl.EndsWith("/")) throw new Exception("Base URL must not end with '/'");
			_apiConnection = new APIConnection(baseUrl, logger);
			_logger = logger;
			_applicationInformation = applicationInformation;
			_machineInformation = machineInformation;
			_sessionManager = sessionManager;
			_userInformation = userInformation;
		}

		public void RegisterThisSession()
		{
			// Each call builds a fresh UploadCheckin; the IDs are turned into strings with
			// ToString, while Version stays a long.
			_apiConnection.Call(new UploadCheckin()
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
