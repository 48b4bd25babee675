/*
 * Supplies a default executable name and path for each configuration application, plus the
 * settings executable name.
 */
namespace Tobii.EyeX.ConfigLauncher
{
    public interface IApplicationResolverExtension
    {
        string GetDefaultExecutableName(ConfigApplicationId applicationId);

        string GetDefaultPath(ConfigApplicationId applicationId);

        string GetSettingsExeName();
    }
}
