/*
 * Builds troubleshooting zip archives on the desktop from log files, folders and individual files
 * registered beforehand in static lists. CollectPackage copies the log4net rolling log, nested
 * zips of registered folders, filtered folder contents and single files into a timestamped staging
 * folder, then zips it. It then stages and zips the EyeData folder separately as a second archive.
 * It returns both archive paths, with an empty string for any archive not made. The registration
 * lists persist across calls until Clear empties them, and copy failures are swallowed so that a
 * partial package still results.
 */
using log4net.Repository.Hierarchy;
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.IO.Compression;
using System.Linq;

namespace Tobii.EyeX.Troubleshoot
{
	public static class Packager
	{
		public const string PackageFolder = "TobiiEyeTrackingTroubleshoot";
		/// <summary>
		/// These are registered single file paths; each one is copied flat into the package root
		/// under its own file name.
		/// </summary>
		public static List<string> Files = new List<string>();
		public static List<FolderPackageInfo> Folders = new List<FolderPackageInfo>();
		public static List<FolderToZipInfo> FoldersToZip = new List<FolderToZipInfo>();

		public static string[] CollectPackage()
		{
			var timeStamp = DateTime.Now.ToString("yyyy-MM-dd-HHmmss", CultureInfo.InvariantCulture);
			var toisuDirectory = new DirectoryInfo(Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.Desktop), PackageFolder));

			if (!toisuDirectory.Exists)
			{
				toisuDirectory.Create();
			}
			var packageFolder = $"{"TobiiEyeTrackingTroubleshootPackage"}-{timeStamp}";
			var tobiiOutputFolder = toisuDirectory.CreateSubdirectory(packageFolder);

			// The log is taken from the first CustomRollingAppender on the root logger; without
			// one, nothing is packaged and both returned paths are empty.
			var appender = ((Hierarchy)log4net.LogManager.GetRepository()).Root.Appenders.OfType<CustomRollingAppender>().FirstOrDefault();
			if (appender == null)
			{
				return new[] { string.Empty, string.Empty };
			}
			var logFilePath = Path.Combine(tobiiOutputFolder.FullName, Path.GetFileName(appender.File));
			// Copyfile opens the log with ReadWrite sharing so it can be read while the appender
			// may still be writing to it.
			Copyfile(appender.File, logFilePath);

			var zipFilePath = $"{tobiiOutputFolder.FullName}.zip";

			foreach (var folder in FoldersToZip)
			{
				try
				{
					var outputFolder = new DirectoryInfo(Path.Combine(tobiiOutputFolder.FullName, folder.OutputFolderName));
					if (!outputFolder.Exists)
					{
						outputFolder.Create();
					}
					var outputFile = Path.Combine(outputFolder.FullName, folder.OutputZipFileName);
					// Each registered folder becomes a nested zip inside its own output subfolder.
					// An IOException, such as an existing target zip, skips only that folder.
					ZipFile.CreateFromDirectory(folder.FolderPath, outputFile, CompressionLevel.Optimal, folder.IncludeBaseDirectory);
				}
				catch (IOException)
				{
				}
			}

			foreach (var folder in Folders)
			{
				try
				{
					// The EyeData folder is kept out of the main archive and packaged separately
					// below.
					if (string.Compare(folder.OutputFolderName, "EyeData", StringComparison.CurrentCultureIgnoreCase) == 0)
					{
						continue;
					}
					CopyFolder(folder, tobiiOutputFolder);

				}
				catch (DirectoryNotFoundException)
				{
				}
			}

			foreach (string outputFile in Files)
			{
				try
				{
					var fileInfo = new FileInfo(outputFile);
					var defaultFile = Path.Combine(tobiiOutputFolder.FullName, fileInfo.Name);
					if (fileInfo.Exists)
					{
						// CopyTo does not overwrite, so when two registered files share a name the
						// later one throws and is silently skipped.
						fileInfo.CopyTo(defaultFile);
					}
				}
				catch (Exception)
				{
				}
			}

			// The main archive is written beside the staging folder as its name plus .zip, so the
			// archive never contains itself.
			ZipFile.CreateFromDirectory(tobiiOutputFolder.FullName, zipFilePath, CompressionLevel.Optimal, false);
			DeleteFolder(tobiiOutputFolder);

			// This path stays empty when no EyeData folder is registered or when packaging it
			// throws.
			var zipFilePathWithED = string.Empty;
			try
			{
				foreach (var folder in Folders)
				{
					if (string.Compare(folder.OutputFolderName, "EyeData", StringComparison.CurrentCultureIgnoreCase) == 0)
					{
						// The staging folder was deleted above, so CopyFolder recreates it holding
						// only the EyeData contents.
						CopyFolder(folder, tobiiOutputFolder);
						// For example, ...Package-<timestamp>.zip becomes
						// ...Package-<timestamp>_EyeData.zip in the same directory.
						zipFilePathWithED = AddSuffix(zipFilePath, "_EyeData");
						ZipFile.CreateFromDirectory(tobiiOutputFolder.FullName, zipFilePathWithED, CompressionLevel.Optimal, false);
						// The source eye data folder is deleted once packaged, so a later run will
						// not collect it again.
						DeleteFolder(new DirectoryInfo(folder.FolderPath));
						break;
					}
				}
			}
			catch (Exception)
			{
				zipFilePathWithED = string.Empty;
			}

			DeleteFolder(tobiiOutputFolder);
			return new string[] { zipFilePath, zipFilePathWithED };
		}

		public static void AddFolder(string folderPath, List<string> filePatterns, string outputFolderName, bool includeSubdirectories = true, int maxCount = 0, DateTime? lastWriteTime = null)
		{
			Folders.Add(new FolderPackageInfo(folderPath, filePatterns, outputFolderName, includeSubdirectories, maxCount, lastWriteTime));
		}

		public static void AddFolderAsZipFile(string folderPath, string outputFolderName, string outputZipFileName, bool includeBaseDirectory = false)
		{
			FoldersToZip.Add(new FolderToZipInfo(folderPath, outputFolderName, outputZipFileName, includeBaseDirectory));
		}

		public static void CleanUpEyeData()
		{
			try
			{
				var toisuDirectory = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.Desktop), PackageFolder);
				// Removes EyeData archives made by earlier runs from the package folder; if that
				// folder is missing, the call throws and the error is ignored.
				Array.ForEach(Directory.GetFiles(toisuDirectory, "*EyeData*.zip"),
					delegate (string file)
					{
						File.Delete(file);
					});
			}
			catch (Exception)
			{
			}
		}

		public static void Clear()
		{
			Files.Clear();
			Folders.Clear();
			FoldersToZip.Clear();
		}

		private static void Copyfile(string source, string target)
		{
			try
			{
				using (var inputStream = new FileStream(source, FileMode.Open, FileAccess.Read, FileShare.ReadWrite))
				{
					// The file is copied in 10 KB chunks, and FileMode.Create overwrites any
					// existing target.
					const int Size = 10 * 1024;
					var buffer = new byte[Size];
					using (var outputStream = new FileStream(target, FileMode.Create))
					{
						int count;
						while ((count = inputStream.Read(buffer, 0, buffer.Length)) > 0)
						{
							outputStream.Write(buffer, 0, count);
						}
					}
				}
			}
			catch (Exception)
			{
			}
		}

		private static void CopyFolder(FolderPackageInfo folder, DirectoryInfo tobiiOutputFolder)
		{
			try
			{
				var dir = new DirectoryInfo(folder.FolderPath);
				var outputFolder = new DirectoryInfo(Path.Combine(tobiiOutputFolder.FullName, folder.OutputFolderName));
				if (!outputFolder.Exists)
				{
					outputFolder.Create();
				}


				// With MaxCount set, names sort in descending ordinal order so that Take keeps the
				// highest names; otherwise they sort ascending.
				SortedSet<FileInfo> fileSortedSet = folder.MaxCount > 0
					? new SortedSet<FileInfo>(Comparer<FileInfo>.Create((x, y) => string.CompareOrdinal(y.Name, x.Name)))
					: new SortedSet<FileInfo>(Comparer<FileInfo>.Create((x, y) => string.CompareOrdinal(x.Name, y.Name)));

				foreach (var filter in folder.FilePatterns)
				{
					// The set union merges overlapping patterns without duplicates. Because the
					// comparer looks only at names, equal names from different subdirectories also
					// collapse into one entry.
					fileSortedSet.UnionWith(dir.GetFiles(filter, folder.IncludeSubdirectories ? SearchOption.AllDirectories : SearchOption.TopDirectoryOnly).ToList());
				}

				// Only files written strictly after LastWriteTime are kept.
				var filesToCopy = folder.LastWriteTime.HasValue
					? (from f in fileSortedSet where f.LastWriteTime > folder.LastWriteTime select f)
					: fileSortedSet;

				// Take is applied after the date filter, so a MaxCount of 3 keeps at most the
				// three highest names among the newer files; 0 means no limit.
				foreach (var file in filesToCopy.Take(folder.MaxCount > 0 ? folder.MaxCount : fileSortedSet.Count))
				{
					try
					{
						var destinationFile = Path.Combine(outputFolder.FullName, file.Name);
						// Files from subdirectories are flattened into one folder; an existing
						// target file throws, and that file alone is skipped.
						file.CopyTo(destinationFile);
					}
					catch
					{
					}
				}
			}
			catch
			{
			}
		}

		private static void DeleteFolder(DirectoryInfo directory)
		{
			try
			{
				// This is a recursive delete, and a failure leaves the folder in place without
				// telling the caller.
				directory.Delete(true);
			}
			catch (Exception)
			{
			}
		}

		/// <summary>
		/// Inserts the suffix between the file name and its extension and keeps the directory.
		/// </summary>
		private static string AddSuffix(string filename, string suffix)
		{
			string fPath = Path.GetDirectoryName(filename);
			string fName = Path.GetFileNameWithoutExtension(filename);
			string ext = Path.GetExtension(filename);

			return Path.Combine(fPath, fName + suffix + ext);
		}
	}

	/// <summary>
	/// Holds one folder to copy: its file patterns, the target subfolder name, whether to recurse,
	/// a count cap where 0 means no cap, and an optional time filter that keeps only newer files.
	/// </summary>
	public class FolderPackageInfo
	{
		public string FolderPath { get; }

		public List<string> FilePatterns { get; }

		public string OutputFolderName { get; }

		public bool IncludeSubdirectories { get; }

		public int MaxCount { get; }

		public DateTime? LastWriteTime { get; }

		public FolderPackageInfo(string folderPath, List<string> filePatterns, string outputFolderName, bool includeSubdirectories, int maxCount, DateTime? lastWriteTime)
		{
			FolderPath = folderPath;
			FilePatterns = filePatterns;
			OutputFolderName = outputFolderName;
			IncludeSubdirectories = includeSubdirectories;
			MaxCount = maxCount;
			LastWriteTime = lastWriteTime;
		}
	}

	/// <summary>
	/// Holds one folder to archive as a nested zip inside the named package subfolder.
	/// </summary>
	public class FolderToZipInfo
	{
		public string FolderPath { get; }

		public string OutputFolderName { get; }

		public string OutputZipFileName { get; }

		public bool IncludeBaseDirectory { get; }

		public FolderToZipInfo(string folderPath, string outputFolderName, string outputZipFileName, bool includeBaseDirectory)
		{
			FolderPath = folderPath;
			OutputFolderName = outputFolderName;
			OutputZipFileName = outputZipFileName;
			IncludeBaseDirectory = includeBaseDirectory;
		}
	}
}
