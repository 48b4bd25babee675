/*
 * Returns a fixed install path, class name and DLL name for the brightness API. No settings or
 * registry are consulted, so every read yields the same three literals.
 */
namespace Tobii.EyeX.Interaction.Modules.KeyboardLight.Api.Facade
{
    using Tobii.EyeX.Interaction.Core.Constraints;

    // ReSharper disable once CheckNamespace
    public class StaticBrightnessInfo : ILoadBrightnessApiInfo
    {
        public string Path
        {
            get { return @"C:\Program Files\Cyberel\Command Center\"; }
        }

        public string Name
        {
            get { return "AFXBrightnessControlAPI10"; }
        }

        public string DllName
        {
            get { return "BrightnessAPI.dll"; }
        }
    }
}
