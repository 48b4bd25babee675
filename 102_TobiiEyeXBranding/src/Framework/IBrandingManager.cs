using System;
using System.Reflection;

namespace Tobii.EyeX.Branding.Framework
{
    /// <summary>
    /// Finds and verifies the branding assembly and gives its configuration and UI parts.
    /// </summary>
    public interface IBrandingManager
    {
        Assembly BrandingAssembly { get; }

        string BrandingCodeName { get; }

        IBrandingConfiguration BrandingConfiguration { get; }

        IBrandingUi BrandingUi { get; }

        Action<string> LoggingDelegate { set; }
    }
}
