/*
 * Key with a Toggles flag; IToggleKeyHandler keeps its on/off state for each IToggleKey.
 */
namespace Briteza.Keyboard.Core.Model.Entities.Layout.Keys
{
    public interface IToggleKey : IKey
    {
        bool Toggles { get; set; }
    }
}
