/*
 * An interactor that can be highlighted and whose focus type can be read and changed.
 */
using Tobii.EyeX.Interaction.Core;

namespace Tobii.EyeX.Interaction.Modules.TouchPad.Behaviors
{
    public interface ISimpleInteractor : IHighlightableInteractor
    {
        FocusType FocusType
        {
            get;
            set;
        }
    }
}
