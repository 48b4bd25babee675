/*
 * Provides brightness API info through settable placeholder strings, so tests can swap in any
 * path, class name and DLL name.
 */
namespace Tobii.EyeX.Interaction.Modules.KeyboardLight.Api.Facade
{
    using Tobii.EyeX.Interaction.Core.Constraints;

    // ReSharper disable once CheckNamespace
    public class FakeBrightnessApiInfo : ILoadBrightnessApiInfo
    {
        public string Path { get; set; } = "Fake path";

        public string Name { get; set; } = "Fake class name";

        public string DllName { get; set; } = "Fake dll name";
    }
}
