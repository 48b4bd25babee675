/*
 * The id, label, icon and style strings shared by every key type.
 */
namespace Briteza.Keyboard.Core.Model.Entities.Layout.Keys
{
    public interface IKey
    {
        string Id { get; set; }

        string Label { get; set; }

        string Icon { get; set; }

        string Style { get; set; }
    }
}
