/*
 * Creates an icon object from a name.
 */
namespace Tobii.EyeX.Interaction.Modules.NotificationArea.IconImage
{
    public interface IIconFactory
    {
        IIcon Create(string name);
    }
}
