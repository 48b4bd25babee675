using System.Collections.Generic;
using Tobii.EyeX.Interaction.Foundation;
using Tobii.EyeX.Interaction.Settings.Configuration;

namespace Tobii.EyeX.Interaction.Modules.WindowsCore.Common
{
    /// <summary>
    /// Gate in front of the highlight display. Highlight checks the user setting on every call, so
    /// turning highlights off takes effect at once without re-registering this class.
    /// </summary>
    internal class WindowsCoreHighlightDisplay : IWindowsCoreHighlightDisplay
    {
        readonly IHighlightDisplay _highlightDisplay;
        readonly IUserSettings _userSettings;

        public WindowsCoreHighlightDisplay(IHighlightDisplay highlightDisplay, IUserSettings userSettings)
        {
            _highlightDisplay = highlightDisplay;
            _userSettings = userSettings;
        }

        public void Highlight(IEnumerable<IHighlightableInteractor> interactors)
        {
            // When highlights are disabled, nothing new is shown. An interactor highlighted
            // while enabled is still removed by Unhighlight if the setting is turned off before
            // it is unhighlighted.
            if (!_userSettings.WindowsCore.HighlightsEnabled)
            {
                return;
            }
            _highlightDisplay.Highlight(interactors, null, true);
        }

        public void Unhighlight(IHighlightableInteractor interactor)
        {
            _highlightDisplay.Unhighlight(interactor);
        }
    }
}
