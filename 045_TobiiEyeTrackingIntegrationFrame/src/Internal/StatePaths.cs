/*
 * Builds per-module state paths by appending the module id; for example, "Base" gives
 * signal.integrationtest.command.Base and signal.integrationtest.response.Base.
 */
namespace Tobii.EyeTracking.Integration.Framework.Internal
{
    internal static class StatePaths
    {
        public const string IntegrationTestCommandPath = "signal.integrationtest.command";
        public const string IntegrationTestCommandResponsePath = "signal.integrationtest.response";

        public static string GetTestCommandResponsePathForTestModule(string testModuleId)
        {
            return $"{IntegrationTestCommandResponsePath}.{testModuleId}";
        }

        public static string GetTestCommandPathForTestModule(string testModuleId)
        {
            return $"{IntegrationTestCommandPath}.{testModuleId}";
        }

    }
}
