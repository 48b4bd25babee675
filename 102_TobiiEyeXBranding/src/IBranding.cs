/*
 * Declares one entry point that supplies a branding's configuration provider and its UI provider.
 */
namespace Tobii.EyeX.Branding
{
	public interface IBranding
	{
		IBrandingConfiguration GetBrandingConfiguration();
		IBrandingUi GetBrandingUi();
	}
}
