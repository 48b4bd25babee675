/*
 * Contract for finding the renderer executable path that AvatarHost launches.
 */
namespace Tobii.AvatarCommunication.Host
{
    public interface IAvatarProcessLocator
    {
        string GetRenderersLocation();
    }
}
