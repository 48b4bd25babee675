/*
 * Persists and restores installer State through SerializationHelper. Both methods reject an empty
 * path with ArgumentException.
 */
using System;
using System.Collections.Generic;
using System.IO;
using Tobii.Cx.Popup.Common.Logging;
using Tobii.Cx.Popup.Common.Utilities;
using Tobii.Cx.Popup.Server.Data.DomainModel;

namespace Tobii.UpdateNotifier.UpdateProcess
{
	//Saves and loads state, a list of softwares and their current state in the installation process
	public sealed class StateManager
	{
		/// <summary>
		/// When access to the file is denied, the error is logged as a warning and swallowed, so
		/// the state is simply not saved. Any other failure is logged and rethrown.
		/// </summary>
		public void Save(string filePath, State state)
		{
			if (string.IsNullOrEmpty(filePath))
			{
				throw new ArgumentException("No target file specified", "filePath");
			}

			try
			{
				SerializationHelper.Serialize(state, filePath);
			}
			catch (UnauthorizedAccessException e)
			{
				Log.Warn("Failed to save settings manager to file '" + filePath + "'.", e);
			}
			catch (Exception exception)
			{
				Log.Error("Failed to save settings manager to file '" + filePath + "'.", exception);
				throw;
			}
		}

		/// <summary>
		/// Returns null when the file is missing or cannot be deserialized. Callers must handle a
		/// null State.
		/// </summary>
		public State Load(string filePath)
		{
			if (string.IsNullOrEmpty(filePath))
			{
				throw new ArgumentException("No target file specified", "filePath");
			}

			var installationList = new List<Software>();
			State state = null;

			if (File.Exists(filePath))
			{
				try
				{
					state = SerializationHelper.Deserialize<State>(filePath);
					if (state.QueuedInstallSteps != null)
					{
						foreach (Software software in state.QueuedInstallSteps)
						{
							installationList.Add(software);
						}
					}
				}
				catch (Exception ex)
				{
					// Deserialization errors are logged and not rethrown, so a corrupt file
					// behaves like a missing one.
					Log.ErrorFormat(ex, "Failed to load settings manager from file {0}.", filePath);
				}
			}
			return state;
		}
	}
}
