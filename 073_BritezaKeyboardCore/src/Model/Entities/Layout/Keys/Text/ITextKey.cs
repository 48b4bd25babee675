/*
 * Modifiable key that also carries a Text string.
 */
namespace Briteza.Keyboard.Core.Model.Entities.Layout.Keys.Text
{
    public interface ITextKey : IModifiableKey, IKey
    {
        string Text { get; set; }
    }
}
