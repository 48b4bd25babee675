/*
 * Checks a license given as a GUID string and signals when licenses update.
 */
using System;

namespace Tobii.EyeX.Interaction.Core.Utils
{
	public interface IFeatureLicenseProvider
	{
		bool HasLicense(string licenseGuid);

		event EventHandler<EventArgs> LicensesUpdated;
	}
}
