using System.Configuration;

namespace ZalreRia.EyeAssist.Bootstrapper.Configuration
{
	/// <summary>
	/// A list of &lt;add .../&gt; elements in the order the configuration file gives them.
	/// </summary>
	public class ElementCollection<TElement> : ConfigurationElementCollection where TElement : ConfigurationElement, new()
	{
		protected override ConfigurationElement CreateNewElement()
		{
			return new TElement();
		}

		protected override object GetElementKey(ConfigurationElement element)
		{
			return element;
		}
	}
}
