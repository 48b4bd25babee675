using System.Configuration;

namespace ZalreRia.EyeAssist.Bootstrapper.Configuration
{
	public static class FileConfigurationHelper
	{
		/// <summary>
		/// Reads the files of a <see cref="FilesSection"/> in the application's configuration file.
		/// </summary>
		public static FilesCollection GetCollectionInFilesSection(string sectionName)
		{
			var section = (FilesSection)ConfigurationManager.GetSection(sectionName);
			return section.Files;
		}
	}
}
