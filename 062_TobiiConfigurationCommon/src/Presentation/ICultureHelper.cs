using System.Windows;

namespace Tobii.Configuration.Common.Presentation
{
    /// <summary>
    /// Determines whether the UI flow needs to be left-to-right or right-to-left.
    /// </summary>
    public interface ICultureHelper
    {
        /// <summary>
        /// Whether the operating system language reads right to left.
        /// </summary>
        bool IsOSLanguageRightToLeft { get; }

        /// <param name="cultureName">The culture such as en-US or fr-CA</param>
        FlowDirection GetTextFlowDirectionForCulture(string cultureName);
    }
}
