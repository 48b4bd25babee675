/*
 * Launches a configuration tool on a background task and completes the returned task once the
 * engine reports the tool as active, or after a wait of up to 10 seconds. A semaphore lets one
 * launch run at a time. Each launch records its tool, clears the event and subscribes to the
 * observer before calling the context. The context's callback reads the result code, waits for the
 * observer's signal, unsubscribes, frees the semaphore and then completes the task with that code.
 */
using System;
using System.Collections.Generic;
using System.Runtime.CompilerServices;
using System.Threading;
using System.Threading.Tasks;
using Tobii.Tech.NETCommon.Logging;
using Tobii.Interaction.Framework;
using Tobii.EyeX.Interaction.Foundation.States;
using Tobii.Interaction;
using Tobii.Interaction.Model;

namespace Tobii.EyeX.Interaction.Foundation
{
	/// <summary>
	/// Provides methods for launching the <see cref="T:Tobii.EyeX.Framework.ConfigurationTool" /> flows asynchronously.
	/// </summary>
	public class ConfigurationFlowLauncher : IConfigurationFlowLauncher
	{
		/// <summary>
		/// The wait is in milliseconds: 10000 ms is 10 s. When it runs out, the callback goes on
		/// and returns the same result code.
		/// </summary>
		private const int WaitForConfigurationToolTimeout = 10000;

		private readonly IContext _context;

		private readonly ActiveConfigurationToolsStateObserver _activeConfigurationToolsStateObserver;

		private readonly AutoResetEvent _autoResetEvent;

		private ConfigurationTool _launchedConfigurationTool;

		private readonly SemaphoreSlim _launchSemaphore = new SemaphoreSlim(1, 1);

		public ConfigurationFlowLauncher(IContext context, ActiveConfigurationToolsStateObserver activeConfigurationToolsStateObserver)
		{
			_context = context;
			_activeConfigurationToolsStateObserver = activeConfigurationToolsStateObserver;
			_autoResetEvent = new AutoResetEvent(initialState: false);
		}

		/// <summary>
		/// Signals the waiting callback only when the valid active-tool list contains the tool this
		/// launch recorded.
		/// </summary>
		private void ActiveConfigurationToolsStateObserverOnChanged(object sender, EngineStateValue<List<ConfigurationTool>> engineStateValue)
		{
			if (engineStateValue != null && engineStateValue.IsValid)
			{
				this.LogInfo("Active configuration tools changed");
			}
			if (engineStateValue != null && engineStateValue.IsValid && engineStateValue.Value.Contains(_launchedConfigurationTool))
			{
				_autoResetEvent.Set();
			}
		}

		/// <summary>
		/// Launches configuration flow asynchronously.
		/// </summary>
		/// <param name="configurationTool"> Configuration tool to launch.</param>
		/// <returns>Result of launching the configuration flow.</returns>
		public Task LaunchConfigurationFlow(ConfigurationTool configurationTool)
		{
			// Completed from the context's callback, so the returned task ends when the launch
			// callback finishes, not when Task.Run ends.
			TaskCompletionSource<ResultCode> deferred = new TaskCompletionSource<ResultCode>();
			Task.Run(delegate
			{
				// The field holds one tool at a time, so launches run one after another.
				_launchSemaphore.Wait();
				_launchedConfigurationTool = configurationTool;
				// Clears any signal left over from an earlier launch.
				_autoResetEvent.Reset();
				// Subscribes before launching, so an activation reported before the callback runs
				// still leaves the event set.
				_activeConfigurationToolsStateObserver.Changed +=
					ActiveConfigurationToolsStateObserverOnChanged;
				try
				{
					_context.LaunchConfigurationTool(configurationTool, delegate(IAsyncData data)
					{
						ResultCode tmp = HandleAsyncData(data);
						if (configurationTool != ConfigurationTool.StatusMessages)
						{
							// StatusMessages skips this wait.
							_autoResetEvent.WaitOne(WaitForConfigurationToolTimeout);
						}
						_activeConfigurationToolsStateObserver.Changed -=
							ActiveConfigurationToolsStateObserverOnChanged;
						_launchSemaphore.Release();
						deferred.TrySetResult(tmp);
					});
				}
				catch
				{
					// Undoes the subscription and frees the semaphore, so a throwing launch does
					// not block later ones.
					_activeConfigurationToolsStateObserver.Changed -=
						ActiveConfigurationToolsStateObserverOnChanged;
					_launchSemaphore.Release();
					throw;
				}
			});
			return deferred.Task;
		}

		/// <summary>
		/// Handles async data about launching the configuration flow.
		/// </summary>
		/// <param name="data">The async data.</param>
		/// <returns>The result code of the data.</returns>
		private ResultCode HandleAsyncData(IAsyncData data)
		{
			// Stays Unknown when the data holds no result code. Ok is returned without logging.
			ResultCode resultCode = ResultCode.Unknown;
			if (data.TryGetResultCode(out resultCode) && resultCode != ResultCode.Ok)
			{
				string errorMessage;
				if (data.TryGetErrorMessage(out errorMessage))
				{
					this.LogError("Result code " + resultCode + " Error message: " + errorMessage);
				}
				this.LogError("Result code " + resultCode);
			}
			return resultCode;
		}
	}
}
