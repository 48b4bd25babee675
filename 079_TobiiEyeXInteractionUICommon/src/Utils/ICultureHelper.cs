namespace Tobii.EyeX.Interaction.UI.Common.Utils
{
    using System.Windows;

    /// <summary>
    /// An interface to abstract the normal usage of Culture in favor for Unit Testable Culture.
    /// </summary>
    public interface ICultureHelper
    {

        /// <summary>
        /// Gets the text flow direction for culture.
        /// </summary>
        /// <param name="cultureName">Name of the culture.</param>
        FlowDirection GetTextFlowDirectionForCulture(string cultureName);

        /// <summary>
        /// Determines whether [is os language right to left].
        /// </summary>
        /// <returns><c>true</c> if [is os language right to left]; otherwise, <c>false</c>.</returns>
        bool IsOslanguageRightToLeft();
    }
}
