using System;
using System.IO;
using System.Reflection;
using ZalreRia.EyeAssist.Bootstrapper.Services;

namespace ZalreRia.EyeAssist.Bootstrapper.Installation
{
	/// <summary>
	/// Copies the screen plane files shipped in the ScreenPlanes folder beside the installer to the
	/// folder in ProgramData where the eye tracking software reads them.
	/// </summary>
	public class ScreenPlanesInstaller
	{
		private const string ScreenPlanesFolderName = "ScreenPlanes";

		private static readonly string ScreenPlanesDirectory = Path.Combine(
			Environment.GetFolderPath(Environment.SpecialFolder.CommonApplicationData), "Tobii", "Tobii Interaction", ScreenPlanesFolderName);

		private readonly ILogService _logService;

		public ScreenPlanesInstaller(ILogService logService)
		{
			_logService = logService;
		}

		/// <summary>
		/// Existing files of the same name are replaced; failures are logged and do not stop the
		/// installation.
		/// </summary>
		public void CopyScreenPlanesToProgramData()
		{
			var sourceDirectory = Path.Combine(Path.GetDirectoryName(Assembly.GetExecutingAssembly().Location) ?? string.Empty, ScreenPlanesFolderName);
			if (!Directory.Exists(sourceDirectory))
			{
				_logService.Info("No screen planes to copy in " + sourceDirectory);
				return;
			}

			try
			{
				Directory.CreateDirectory(ScreenPlanesDirectory);
				foreach (var file in Directory.GetFiles(sourceDirectory))
				{
					var destination = Path.Combine(ScreenPlanesDirectory, Path.GetFileName(file));
					File.Copy(file, destination, true);
					_logService.Info("Copied screen plane " + file + " to " + destination);
				}
			}
			catch (Exception ex)
			{
				_logService.Error("Failed to copy screen planes to " + ScreenPlanesDirectory, ex);
			}
		}
	}
}
