using System;

namespace Tobii.EyeX.Config
{
	/// <summary>
	/// Event arguments received when receiving a windows session has been changed.
	/// </summary>
	public class SessionChangedEventArgs : EventArgs
	{
		/// <summary>
		/// The reason for why the session has been changed.
		/// 
		/// Possible reasons could be a user logging in or logging out.
		/// </summary>
		public SessionChangedReasons ChangedReason;
	}
}
