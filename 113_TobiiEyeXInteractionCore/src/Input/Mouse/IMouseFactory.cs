/*
 * Creates a mouse that reads raw events unless other source flags are given.
 */
namespace Tobii.EyeX.Interaction.Core.Input.Mouse
{
    public interface IMouseFactory
    {
        Tobii.Tech.NETCommon.Input.Mouse.IMouse Create(EventSourceType sourceTypeFlags = EventSourceType.Raw);
    }
}
