using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Reflection;
using ZalreRia.EyeAssist.Bootstrapper.Configuration;
using ZalreRia.EyeAssist.Bootstrapper.Services;

namespace ZalreRia.EyeAssist.Bootstrapper.Installation
{
	/// <summary>
	/// Builds the ordered install queue from the configured files, pairing each file with the
	/// processes that will install it.
	/// </summary>
	public class InstallProcessesCollector
	{
		private readonly ILogService _logService;

		private readonly FilesCollection _filesCollection;

		private List<KeyValuePair<FileElement, Process>> _installProcessList;

		public InstallProcessesCollector(FilesCollection filesCollection, ILogService logService)
		{
			_filesCollection = filesCollection;
			_logService = logService;
		}

		/// <summary>
		/// Invoked for each file that is skipped because it is missing
		/// </summary>
		public event EventHandler<InstallerFileNotFoundEventArgs> InstallerFileNotFound;

		public IList<KeyValuePair<FileElement, Process>> InstallProcesses
		{
			get { return _installProcessList; }
		}

		public int TotalInstallSize { get; private set; }

		public void GenerateProcesses(Func<ProcessStartInfo, Process> processFactory)
		{
			// Each queued process adds its file's RelativeSize, so a file with an uninstall step
			// and an install step counts twice. For example, sizes 10 and 20 with the second also
			// uninstalling give a total of 50.
			TotalInstallSize = 0;
			var processes = new List<KeyValuePair<FileElement, Process>>();
			foreach (FileElement fileElement in _filesCollection)
			{
				if (SkipProcess(fileElement))
				{
					_logService.Info(string.Format("File will be skipped during installation: {0}", fileElement.DisplayName));
					continue;
				}

				var filePath = AppendCurrentDirectoryToPath(fileElement.FileName);
				if (File.Exists(filePath))
				{
					foreach (var process in CreateInstallProcessesInfo(fileElement).Select(processFactory))
					{
						processes.Add(new KeyValuePair<FileElement, Process>(fileElement, process));
						TotalInstallSize += fileElement.RelativeSize;
					}
				}
				else
				{
					// Raised without a null check, so a handler must be attached before
					// GenerateProcesses runs or a missing file throws a NullReferenceException.
					InstallerFileNotFound(this, new InstallerFileNotFoundEventArgs(fileElement));
					_logService.Warn("File does not exist: " + filePath);
				}
			}
			FillInstallProcessListAccordingToPrerequisites(processes);
		}

		private static string GetInstallationPath(FileElement fileElement)
		{
			if (fileElement == null) return string.Empty;
			return AppendCurrentDirectoryToPath(fileElement.FileName);
		}

		private static string AppendCurrentDirectoryToPath(string path)
		{
			path = path ?? string.Empty;
			string rootDirectory = Path.GetDirectoryName(Assembly.GetExecutingAssembly().Location);
			// Leading and trailing backslashes are trimmed first, because Path.Combine would treat
			// a path that starts with a backslash as rooted and discard the directory.
			return rootDirectory == null ? path : Path.Combine(rootDirectory, path.Trim(new[] {'\\'}));
		}

		private static bool ShouldInstall(FileElement fileElement, SoftwareInstallationInfo installationInfo)
		{
			var version = InstallUtils.ParseVersion(fileElement.Version);
			// A file that is already installed is reinstalled only when its version is newer and
			// ReplacePreviousVersions is set; an empty version string parses as 0.0.
			return !installationInfo.IsInstalled || (version.IsNewerThan(installationInfo.InstalledVersion) && fileElement.ReplacePreviousVersions);
		}
		
		private static string ExpandVariable(string arguments, string identifier, string replaceValue)
        {
            // Null or empty arguments become an empty string, so the ProcessStartInfo always gets
            // a non-null value.
            if (string.IsNullOrEmpty(arguments)) return string.Empty;

            if (arguments.Contains(identifier))
            {
                arguments = arguments.Replace(identifier, replaceValue);
            }
            return arguments;
        }
		
		/// <summary>
		/// Creates the install queue, ensuring all prerequisites are installed before their dependents are installed
		/// See http://en.wikipedia.org/wiki/Topological_sorting
		/// </summary>
		/// <param name="installProcessList"></param>
		private void FillInstallProcessListAccordingToPrerequisites(ICollection<KeyValuePair<FileElement, Process>> installProcessList)
		{
			// Kahn-style ordering: each pass appends the first unplaced entry whose prerequisites
			// all have their processes (uninstall and install) already in the list. This costs
			// O(n²) passes and keeps the configured order among ready entries.
			_installProcessList = new List<KeyValuePair<FileElement, Process>>();
			Predicate<PrerequisiteFileElement> listContainsPrereq =
				prereq => _installProcessList.Exists(kvp => kvp.Key.Identifier == prereq.Identifier)
					&& installProcessList.All(kvp => kvp.Key.Identifier != prereq.Identifier || _installProcessList.Contains(kvp));

			do
			{
				// Find the first install entry,
				// that is not already prepared for installation,
				// that lists all of its prerequisites as already in the prepared list
				KeyValuePair<FileElement, Process> installProcess =
					installProcessList.FirstOrDefault(
						kvp => !_installProcessList.Contains(kvp) && kvp.Key.PrerequisiteFiles.GetEnumerator().All(listContainsPrereq));

				// If we could not find anything, we are presumbly in a situation where all files left prereq is not in the list
				if (installProcess.Key == null)
				{
					// Nothing can be placed, which means a prerequisite is missing, skipped or
					// part of a cycle.
					break;
				}

				_installProcessList.Add(installProcess);
			}
			while (_installProcessList.Count < installProcessList.Count);

			// An incomplete ordering throws, and _installProcessList then keeps only the part that
			// could be ordered.
			if (_installProcessList.Count != installProcessList.Count)
			{
				_logService.Warn("Could not satisfy all installation prerequisites.");
				throw new PrerequisitesException();
			}
		}

		/// <summary>
		/// Create process start info which may be of two kinds:
		/// * First, a "documentor" that write the installation process onto the specified file path.
		/// * Second, a process start info of the current file to install
		/// 
		/// If the "documentor" have been already installed, a "reverter" is also created that when started will revert
		/// the program back to the state fore it was installed by this installer.
		/// </summary>
		/// <param name="fileElement">An application to install</param>
		/// <returns>
		/// A collection of process start information:
		/// * reverter if the application has been installed before and the script defines an uninstallBeforeInstall element
		/// * process start info for the current application to install 
		/// </returns>
		private IEnumerable<ProcessStartInfo> CreateInstallProcessesInfo(FileElement fileElement)
		{
			try
			{
				if (fileElement == null)
				{
					throw new ArgumentException("fileElement");
				}
				var processList = new List<ProcessStartInfo>(2);

				string path = GetInstallationPath(fileElement);
				// When the file is missing the list is empty, but GenerateProcesses has already
				// checked the same path before calling this.
				if (!File.Exists(path)) return processList;
				SoftwareInstallationInfo installationInfo = SoftwareInstallationInfo.FromFileElement(fileElement);
				bool shouldInstall = ShouldInstall(fileElement, installationInfo);
				if (shouldInstall)
				{
					_logService.Info("Creating processes to install " + fileElement.DisplayName + " " + fileElement.Version + ".");
					var tempPath = Path.GetTempPath();
					var logFile = Path.Combine(tempPath, fileElement.DisplayName + "_install.txt");
					var reverterLog = Path.Combine(tempPath, fileElement.DisplayName + "_uninstall.txt");
					// The uninstall step is added before the install step, so the old version is
					// removed first in the queue.
					if (fileElement.UninstallBeforeInstall && installationInfo.IsInstalled)
					{
						_logService.Info("Previously installed " + fileElement.DisplayName + " " + installationInfo.InstalledVersion + " will be uninstalled.");
						string arguments = ExpandVariable(fileElement.UninstallArguments, "{productCode}", installationInfo.ProductCode);
						arguments = ExpandVariable(arguments, "{logFile}", string.Format("\"{0}\"", reverterLog));
						processList.Add(new ProcessStartInfo
						                	{
						                		FileName = string.IsNullOrEmpty(fileElement.Executor) ? path : fileElement.Executor,
						                		Arguments = arguments
						                	});
					}
					string documentingArguments = ExpandVariable(fileElement.Arguments, "{fileName}", string.Format("\"{0}\"", path));
					documentingArguments = ExpandVariable(documentingArguments, "{logFile}", string.Format("\"{0}\"", logFile));
					string workingDir = Path.GetDirectoryName(Assembly.GetExecutingAssembly().Location) ?? string.Empty;
					// Path.Combine returns the second argument when it is rooted, and path here is
					// already absolute, so the directory of the installer file wins.
					workingDir = Path.Combine(workingDir, Path.GetDirectoryName(path) ?? string.Empty);
					string fileName = string.IsNullOrEmpty(fileElement.Executor) ? path : fileElement.Executor;
					_logService.Info(string.Format(CultureInfo.InvariantCulture, "Creating process, file name: {0}, arguments: {1}, working directory {2}", fileName,
					                               documentingArguments, workingDir));
					processList.Add(new ProcessStartInfo
					                	{
					                		FileName = fileName,
					                		Arguments = documentingArguments,
					                		WorkingDirectory = workingDir
					                	});
				}
				return processList;
			}
			catch (Exception ex)
			{
				_logService.Error("Failed to create install process", ex);
				throw;
			}
		}
		
		private bool SkipProcess(FileElement fileElement)
		{
			if (InstallationOptions.NoUpdate && fileElement.IsUpdateNotifier)
			{
				return true;
			}
			return false;
		}
	}
}
