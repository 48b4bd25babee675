/*
 * Declares highlighting a whole set of interactors at once, while unhighlighting takes one
 * interactor per call.
 */
using System.Collections.Generic;
using Tobii.EyeX.Interaction.Foundation;

namespace Tobii.EyeX.Interaction.Modules.WindowsCore.Common
{
    internal interface IWindowsCoreHighlightDisplay
    {

        void Highlight(IEnumerable<IHighlightableInteractor> interactors);

        void Unhighlight(IHighlightableInteractor interactor);
    }
}
