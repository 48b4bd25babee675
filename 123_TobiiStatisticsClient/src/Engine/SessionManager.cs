/*
 * Creates one random GUID at construction and returns that same ID for the object's whole
 * lifetime.
 */
using System;

namespace Tobii.Statistics.Client.Engine
{
	public class SessionManager
	{
		private readonly Guid _sessionID;

		public SessionManager()
		{
			_sessionID = Guid.NewGuid();
		}

		public Guid SessionID
		{
			get { return _sessionID; }
		}
	}
}
