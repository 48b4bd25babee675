using System;
using System.Threading.Tasks;
using Tobii.Statistics.Client.Common;
using Tobii.Statistics.Client.Common.Infrastructure;
using Tobii.Statistics.Client.Engine.APIServer.Calls.Info;
using Tobii.Statistics.Client.Utils.Network;

namespace Tobii.Statistics.Client.Engine
{
	public class VersionCheckOnline
	{
		private readonly Configuration _configuration;
		private readonly APIConnection _apiConnection;

		public VersionCheckOnline(Configuration configuration, ILogger logger)
		{
			_configuration = configuration;
			_apiConnection = new APIConnection(configuration.UploadURL, logger);
		}

		/// <summary>
		/// Resets the flags, then runs the version request on a background task and returns at
		/// once. Finished is set once the results are stored, even if the call failed. On failure
		/// ServerIsNewer stays false, ServerVersion keeps its old value and the callback is not
		/// invoked.
		/// </summary>
		public void Check(Action callback = null)
		{
			Finished = false;
			ServerIsNewer = false;

			Task.Factory.StartNew(() =>
						{
							var response = _apiConnection.Call<InfoVersionIncoming>(new InfoVersion());

							try
							{
								if (response == null || !response.IsOK())
									return;

								var compat = Common.Version.Compute(response.Version);
								var stat = Common.Version.StatisticsDLL;

								ServerVersion = response.Version;
								// ServerIsNewer means only that the versions are incompatible, not
								// that one is higher.
								ServerIsNewer = !Common.Version.AreCompatible(compat, stat);
							}
							finally
							{
								Finished = true;
							}

							// The callback runs on the background task's thread, not the caller's.
							if (callback != null) callback();
						});
		}

		public bool Finished { get; set; }

		public bool ServerIsNewer { get; set; }

		public string ServerVersion { get; set; }
	}
}
