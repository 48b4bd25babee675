using System;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Text;

using Tobii.Tech.NETCommon.Logging;
using Tobii.Tech.NETCommon.TrackingDevice.API;

namespace Tobii.Tech.NETCommon.TrackingDevice
{
  /// <summary>
  /// Provides the embedded license key
  /// </summary>
  internal sealed class AssemblyLicense : ILicenseProvider
  {
    #region Fields

    /// <summary>
    /// The license resource postfix
    /// </summary>
    private const string LicenseKeyResourceName = "se_license_key_interaction_engine";

    #endregion

    #region Constructors

    /// <summary>
    /// Initializes a new instance of the <see cref="AssemblyLicense"/> class.
    /// </summary>
    public AssemblyLicense()
    {
      // Read once at construction, so the instance keeps this value for its lifetime.
      this.Key = GetLicenseKey();
    }

    #endregion

    #region Properties

    /// <summary>
    /// Gets the license key.
    /// </summary>
    /// <returns>the license key</returns>
    public string Key { get; }

    #endregion

    #region Methods

    /// <summary>
    /// Gets the license key (it is embedded in this assembly).
    /// </summary>
    /// <returns>the license key</returns>
    private static string GetLicenseKey()
    {
      Assembly executingAssembly = Assembly.GetExecutingAssembly();
      // Matches by suffix because manifest resource names carry the default namespace and folder
      // as a prefix; the first match wins if several end the same way.
      string resourceName = executingAssembly.GetManifestResourceNames().FirstOrDefault(r => r.EndsWith(LicenseKeyResourceName));
      if (!string.IsNullOrWhiteSpace(resourceName))
      {
        try
        {
          Stream stream = executingAssembly.GetManifestResourceStream(resourceName);
          if (stream == null)
            return string.Empty;

          // Reads the resource as UTF-16 little-endian text, so the key must be stored in that
          // encoding or it comes back garbled.
          return new StreamReader(stream, Encoding.Unicode).ReadToEnd();
        }
        catch (Exception ex) when (ex is OutOfMemoryException || ex is IOException || ex is ArgumentException || ex is BadImageFormatException || ex is NotImplementedException)
        {
          //ignore
        }
      }

      // No matching resource, or a read failure caught above, yields an empty key rather than an
      // exception.
      return string.Empty;
    }

    #endregion
  }
}
