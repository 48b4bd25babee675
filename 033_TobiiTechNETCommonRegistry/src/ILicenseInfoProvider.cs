/*
 * Reads all licenses as a read-only map of string pairs.
 */
using System.Collections.ObjectModel;

namespace Tobii.Tech.NETCommon.Registry
{
    public interface ILicenseInfoProvider
    {
        ReadOnlyDictionary<string, string> ReadAllLicenses();
    }
}
