/*
 * Checkin request body for the "/upload/checkin" path, carrying the app name, a numeric version
 * and the owner, machine and session IDs as strings.
 */
using Tobii.Statistics.Client.Utils.Network;

namespace Tobii.Statistics.Client.Engine.APIServer.Calls.Upload
{
	public class UploadCheckin : BaseOutgoing
	{
		public UploadCheckin() : base("/upload/checkin")
		{
		}

		public string App { get; set; }
		public long Version { get; set; }

		// Machine owner
		public string UserID { get; set; }

		// Machine
		public string MachineID { get; set; }

		// Session
		public string SessionID { get; set; }
	}
}
