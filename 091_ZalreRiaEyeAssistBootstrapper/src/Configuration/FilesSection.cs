using System.Configuration;

namespace ZalreRia.EyeAssist.Bootstrapper.Configuration
{
	/// <summary>
	/// A configuration section that lists the files to install, one &lt;add .../&gt; element each.
	/// </summary>
	public class FilesSection : ConfigurationSection
	{
		[ConfigurationProperty("", IsDefaultCollection = true)]
		public FilesCollection Files
		{
			get { return (FilesCollection)base[""]; }
		}
	}
}
