/*
 * Contract for highlighting a set of interactors together and removing the highlight from a single
 * one.
 */
using System.Collections.Generic;

using Tobii.EyeX.Interaction.Core;

namespace Tobii.EyeX.Interaction.Modules.WindowsCore.Common
{
    internal interface IWindowsCoreHighlightDisplay
    {
        void Highlight(IEnumerable<IHighlightableInteractor> interactors);

        void Unhighlight(IHighlightableInteractor interactor);
    }
}
