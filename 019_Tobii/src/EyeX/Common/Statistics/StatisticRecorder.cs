/*
 * Sets up one process-wide usage-statistics client and records events into it through a static
 * entry point. The constructor checks the deployment state, build revision and a registry flag to
 * decide the session directory and whether the application name gets a "Test." prefix, then
 * CreateStatistics builds the shared Instance and its system-info recorders. Record forwards
 * events only while Instance exists, first flattening WPF Rect, Point and Size arguments into
 * plain numbers. Dispose clears both static properties, so another recorder can be constructed
 * afterwards.
 */
using System;
using System.IO;
using System.Reflection;
using System.Windows;

using Microsoft.Win32;

using Tobii.EyeX.Common.Extensions;
using Tobii.EyeX.Common.Logging;
using Tobii.Experience.Logging.Abstractions;
using Tobii.Statistics.Client.Common;
using Tobii.Statistics.Client.Common.Sessions;
using Tobii.Statistics.Client.Engine;
using Tobii.Statistics.Client.Recorders;

namespace Tobii.EyeX.Common.Statistics
{
	public class StatisticRecorder : IDisposable
	{
		private readonly string _applicationName;
		private readonly string _versionString;
		private static IStatisticsGuard _statisticsGuard;
		private readonly Tobii.Statistics.Client.Engine.Configuration _configuration;

		/// <summary>
		/// Static, so Record works without a reference to the recorder; a non-null value also
		/// blocks a second constructor call.
		/// </summary>
		private static IStatistics Instance { get; set; }
		private static CommonRecorders CollectedSystemInfo { get; set; }

		public StatisticRecorder(string applicationName, IStatisticsGuard statisticsGuard)
		{
			_applicationName = applicationName;
			_statisticsGuard = statisticsGuard;

			// A second recorder throws here until the first one has been disposed.
			if (Instance != null)
			{
				throw new Exception("Only one recorder allowed");
			}

			bool isDeployed = IsDeployed();

			System.Version version = Assembly.GetExecutingAssembly().GetName().Version;
			// Major, minor and build are joined with no separators, so version 2.1.5 gives "215",
			// which CreateStatistics parses to 215.
			_versionString = string.Format("{0}{1}{2}", version.Major, version.Minor, version.Build);

			_configuration = new Tobii.Statistics.Client.Engine.Configuration();

			bool isConfiguredAsTest = IsConfiguredFor("Test");
			// Session data goes to the temp directory when running outside a deployed location or
			// when the DomainHelper check is true, unless the registry "Test" flag is set.
			if (!isDeployed || DomainHelper.IsTobiiComputer)
			{
				if (!isConfiguredAsTest)
				{
					_configuration.DeveloperSessionToTempDir = true;
				}
			}

			if (IsDevelopmentBuild() || isConfiguredAsTest)
			{
				_applicationName = "Test." + _applicationName;
			}

			CreateStatistics();
		}

		private void CreateStatistics()
		{
			_configuration.UploadEveryDay = true;
			_configuration.SubmissionPolicy = SubmissionPolicy.PreviousSessionsOnStartWithinThisProcess;
			_configuration.RecordingLevel = Level.TobiiUsage;
			// Relies on the constructor having already set _applicationName, _versionString and
			// _configuration.
			Instance = UsageStatistics.Create(_applicationName, int.Parse(_versionString), "", new StatisticsLogger(), _configuration, new StatisticsGuardAdapter(_statisticsGuard));
			CollectedSystemInfo = CommonRecorders.Create(Instance);
		}

		private void DisposeStatistics()
		{
			if (CollectedSystemInfo != null)
			{
				CollectedSystemInfo.Dispose();
				CollectedSystemInfo = null;
			}
			if (Instance != null)
			{
				Instance.Dispose();
				Instance = null;
			}
		}

		private bool IsDevelopmentBuild()
		{
			// A revision of exactly 65534 is treated as a development build, which prefixes the
			// application name.
			return Assembly.GetExecutingAssembly().GetName().Version.Revision == 65534;
		}

		/// <summary>
		/// Returns false when the HKLM software key or the named value is missing, or when the
		/// value cannot be converted; a value such as "True" gives true.
		/// </summary>
		private bool IsConfiguredFor(string name)
		{
			RegistryKey root = Registry.LocalMachine.OpenSubKey(@"Software\Tobii", false);

			if (root != null)
			{
				try
				{
					object value = root.GetValue(name);
					if (value != null)
					{
						return Convert.ToBoolean(value);
					}
				}
				catch (Exception e)
				{
					this.LogInfo(string.Format("Failed to handle keyvalue {0}", e.Message));
				}
				finally
				{
					// The key is closed on every path, including the early return and the logged
					// conversion failure.
					root.Close();
				}
			}
			return false;
		}

		private static bool IsDeployed()
		{
			// Any working directory containing "\stage\", in any letter case, counts as not
			// deployed.
			return !Directory.GetCurrentDirectory().ToLower().Contains(@"\stage\");
		}

		public static void Record(string key, params object[] arguments)
		{
			// Silently does nothing before construction or after Dispose.
			if (Instance == null)
				return;

			var newArgumentList = ExpandKnownTypes(arguments);

			Instance.Record(key, Level.GeneralStats, newArgumentList.ToArray());
		}

		/// <summary>
		/// Each Rect becomes four numbers (X, Y, Width, Height), each Point two and each Size two;
		/// other arguments, including null, pass through unchanged and in order.
		/// </summary>
		private static System.Collections.Generic.List<object> ExpandKnownTypes(System.Collections.Generic.IEnumerable<object> arguments)
		{
			var newArgumentList = new System.Collections.Generic.List<object>();
			foreach (object argument in arguments)
			{
				// These casts give null for a null argument or any other boxed type, so only an
				// exact match takes a branch.
				var rectArgument = argument as Rect?;
				var pointArgument = argument as Point?;
				var sizeArgument = argument as Size?;

				if (rectArgument.HasValue) {
					AddRect(newArgumentList, rectArgument.Value);
				} else if (pointArgument.HasValue) {
					AddPoint(newArgumentList, pointArgument.Value);
				} else if (sizeArgument.HasValue) {
					AddSize(newArgumentList, sizeArgument.Value);
				} else {
					newArgumentList.Add(argument);
				}
			}
			return newArgumentList;
		}

		private static void AddRect(System.Collections.Generic.List<object> newArgumentList, Rect rectArgument) {
			AddPoint(newArgumentList, rectArgument.Location);
			AddSize(newArgumentList,  rectArgument.Size);
		}

		private static void AddPoint(System.Collections.Generic.List<object> newArgumentList, Point pointArgument) {
			newArgumentList.Add(pointArgument.X);
			newArgumentList.Add(pointArgument.Y);
		}

		private static void AddSize(System.Collections.Generic.List<object> newArgumentList, Size sizeArgument) {
			newArgumentList.Add(sizeArgument.Width);
			newArgumentList.Add(sizeArgument.Height);
		}

		public void Dispose()
		{
			DisposeStatistics();
		}
	}
}
