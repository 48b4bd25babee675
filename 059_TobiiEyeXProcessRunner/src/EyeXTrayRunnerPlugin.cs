/*
 * Runs the EyeX tray as a service plugin: when run, it builds a process runner for the tray
 * executable and starts it, and when stopped it blocks until that runner's asynchronous stop
 * completes. The plugin passes itself, as an ILogger, into the runner's arguments, so log calls
 * end up in the service's Send*Message methods. OnStop does nothing if DoRun never created the
 * runner.
 */
using System;
using System.ComponentModel.Composition;
using System.Text;
using Microsoft.Win32;
using Tobii.Tech.NETCommon.Processes;
using Tobii.EyeX.Common;
using Tobii.EyeX.Common.Application;
using Tobii.Tech.NETCommon.Registry;
using Tobii.Service.Plugin.Interface;
using Tobii.Tech.NETCommon.Logging;

namespace Tobii.EyeX.ProcessRunner
{
	// Inside this namespace the bare name ProcessRunner would be the namespace itself.
	using ProcessRunner = Tobii.Tech.NETCommon.Processes.ProcessRunner;

	[Export(typeof(ITobiiServicePlugin))]
	public class EyeXTrayRunnerPlugin : TobiiServicePlugin, ILogger
	{
		ProcessRunner _eyeXInteractionTrayStarter;

		public override string Name
		{
			get { return "EyeX Tray Service"; }
		}

		protected override void DoRun()
		{
			RegisterEyeXTray();
		}

		void RegisterEyeXTray()
		{
			LogInfo("Registering process runner/terminator for Tobii.EyeX.Tray");
			// The path and the start check are passed as method delegates rather than values, so
			// the runner calls them itself instead of getting a result computed here.
			_eyeXInteractionTrayStarter = new ProcessRunner(
				new ProcessRunnerArgs(
					"EyeX Tray",
					"Tobii.EyeX.Tray",
					GetEyeXTrayPath,
					this)
				{
					StartPredicate = IsEyeXInteractionEnabledFor,
					HighIntegrity = true,
					UiAccess = true,
				},
				MutexHelpers.InstallationMutex);

			LogInfo("Starting ProcessRunner for EyeX Tray");
			_eyeXInteractionTrayStarter.Start();
		}

		protected override void OnStop()
		{
			if (_eyeXInteractionTrayStarter != null)
			{
				// WaitAny on a one-element array blocks until that stop task finishes and does not
				// rethrow a fault from it.
				System.Threading.Tasks.Task.WaitAny(new[] { _eyeXInteractionTrayStarter.StopAsync() });
			}
		}

		public override void ReceiveMessage(ITobiiServiceMessage serviceMessage)
		{
		}

		#region ILogger Members

		public void LogDebug(string message, Type logWrapperType = null)
		{
			SendLogDebugMessage(message);
		}

		public void LogInfo(string message, Type logWrapperType = null)
		{
			SendLogInfoMessage(message);
		}

		public void LogWarning(string message, Type logWrapperType = null)
		{
			SendLogWarningMessage(message);
		}

		public void LogError(string message, Type logWrapperType = null)
		{
			SendLogErrorMessage(message);
		}

		public void LogError(string message, Exception e, Type logWrapperType = null)
		{
			// Builds one text block: the message, the exception's message and stack trace, then
			// each inner exception's stack trace after a blank line.
			var sb = new StringBuilder();

			sb.AppendLine(message)
			  .AppendLine("Message: " + e.Message)
			  .AppendLine("Stack trace:")
			  .AppendLine(e.StackTrace);

			// Get inner exceptions
			for (var innerException = e.InnerException; innerException != null; innerException = innerException.InnerException)
			{
				sb.AppendLine()
				  .AppendLine("InnerException stack trace:")
				  .AppendLine(innerException.StackTrace);
			}

			SendLogErrorMessage(sb.ToString());
		}

		// The runner's ILogger takes the exception as an optional argument of each level.
		void ILogger.LogDebug(string message, Exception e, Type logWrapperType) => LogDebug(message, logWrapperType);

		void ILogger.LogInfo(string message, Exception e, Type logWrapperType) => LogInfo(message, logWrapperType);

		void ILogger.LogWarning(string message, Exception e, Type logWrapperType) => LogWarning(message, logWrapperType);

		/// <summary>
		/// A null exception goes to the plain overload and any other to the detailed one; the other
		/// explicit members drop the exception.
		/// </summary>
		void ILogger.LogError(string message, Exception e, Type logWrapperType)
		{
			if (e == null)
				LogError(message, logWrapperType);
			else
				LogError(message, e, logWrapperType);
		}

		#endregion

		bool IsEyeXInteractionEnabledFor(uint activeSessionId)
		{
			var setting = Registry.GetValue(RegistryKeys.CommonSettingsRoot, "InteractionEnabled", null) as string;
			// A missing value, or one that is not a string, counts as enabled; otherwise only
			// "true" in any letter case passes, so "True" enables and "1" does not.
			return setting == null || setting.ToLower() == "true";
		}

		static string GetEyeXTrayPath()
		{
			var interactionFolder = AppPathHelper.GetAppPath("Tobii.EyeX.Interaction.exe");
			if (interactionFolder == null)
				return null;

			// Returns null when the interaction folder is not found; otherwise the result is the
			// tray path followed by the --Hidden argument.
			var trayExePath = System.IO.Path.Combine(interactionFolder, "Tobii.EyeX.Tray.exe");
			return trayExePath + " --Hidden";
		}
	}
}
