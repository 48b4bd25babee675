/*
 * Holds the engine state path that flags the new-profile view as active.
 */
namespace Tobii.Configuration.InteractionEngine
{
    public static class ConfigurationStatePath
    {
        public const string NewProfileViewActive = "signal.configflow.newprofileviewactive";
    }
}
