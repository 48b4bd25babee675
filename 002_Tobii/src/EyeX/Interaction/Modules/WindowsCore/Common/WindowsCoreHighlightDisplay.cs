using System.Collections.Generic;
using Tobii.EyeX.Interaction.Foundation;
using Tobii.EyeX.Interaction.Settings.Configuration;

namespace Tobii.EyeX.Interaction.Modules.WindowsCore.Common
{
    /// <summary>
    /// Gate in front of the highlight display. Both calls check the user setting on every call, so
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
            // When highlights are disabled, nothing is shown or removed. An interactor highlighted
            // while enabled stays highlighted if the setting is turned off before it is
            // unhighlighted.
            if (!_userSettings.WindowsCore.HighlightsEnabled)
            {
                return;
            }
            _highlightDisplay.Highlight(interactors, null, true);
        }

        public void Unhighlight(IHighlightableInteractor interactor)
        {
            if (!_userSettings.WindowsCore.HighlightsEnabled)
            {
                return;
            }
            _highlightDisplay.Unhighlight(interactor);
        }
    }
}
