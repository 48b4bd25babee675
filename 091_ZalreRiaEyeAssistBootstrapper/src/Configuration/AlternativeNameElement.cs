using System.Configuration;

namespace ZalreRia.EyeAssist.Bootstrapper.Configuration
{
	public class AlternativeNameElement : ConfigurationElement
	{
		[ConfigurationProperty("displayName", IsRequired = true)]
		public string DisplayName
		{
			get { return (string)this["displayName"]; }
		}
	}
}
