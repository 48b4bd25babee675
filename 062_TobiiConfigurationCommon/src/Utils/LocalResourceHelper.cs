/*
 * Reads an embedded resource of an assembly as text. It picks the first manifest resource whose
 * name ends with the given name, ignoring case, and decodes it as UTF-16. It returns an empty
 * string when nothing matches or the stream is null.
 */
using System.IO;
using System.Linq;
using System.Reflection;
using System.Text;

namespace Tobii.Configuration.Common.Utils
{
	public class LocalResourceHelper
	{
		public string ReadResourceText(string resourceName)
		{
			// GetExecutingAssembly is the assembly that holds this helper, not the caller's
			// assembly.
			return ReadResourceText(resourceName, Assembly.GetExecutingAssembly());
		}

		public string ReadResourceText(string resourceName, Assembly asm)
		{
			var resource = asm.GetManifestResourceNames()
						.FirstOrDefault(r => r.EndsWith(resourceName, System.StringComparison.OrdinalIgnoreCase));

			if (!string.IsNullOrWhiteSpace(resource))
			{
				using (var stream = asm.GetManifestResourceStream(resource))
				{
                    if(stream == null)
                    {
                        return string.Empty;
                    }
					using (var reader = new StreamReader(stream, Encoding.Unicode))
					{
						return reader.ReadToEnd();
					}
				}
			}

			return string.Empty;
		}
	}
}
