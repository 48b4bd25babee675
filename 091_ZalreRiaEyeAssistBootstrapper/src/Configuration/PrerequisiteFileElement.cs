using System.Configuration;

namespace ZalreRia.EyeAssist.Bootstrapper.Configuration
{
	public class PrerequisiteFileElement : ConfigurationElement
	{
		/// <summary>
		/// The Identifier of the file that is required.
		/// </summary>
		[ConfigurationProperty("identifier", IsRequired = true)]
		public string Identifier
		{
			get { return (string)this["identifier"]; }
		}
	}
}
