using System.Collections.Generic;
using System.Windows;
using Tobii.EyeX.Branding.Framework;

namespace Tobii.EyeX.Branding
{
	/// <summary>
	/// An object responsible for retrieving branding UI information.
	/// </summary>
	public interface IBrandingUi
	{
		/// <summary>
		/// Initialize the branding with the specified context.
		/// </summary>
		/// <param name="context">A branding context.</param>
		void Initialize(IBrandingContext context);

		/// <summary>
		/// Returns a read-only list of <see cref="System.Windows.ResourceDictionary"/> objects containing
		/// the customized resources to be used in the brand UI skin.
		/// </summary>
		/// <returns>
		/// A list of resource dictionaries containing the resources to override the skin resources.
		/// The list might be empty but never null.
		/// </returns>
		IList<ResourceDictionary> GetSkinResourceDictionaries();
	}
}
