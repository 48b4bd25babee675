/*
 * Holds one lighting zone's settable data for tests: ID, description, location and current
 * brightness.
 */
using Tobii.EyeX.Interaction.Modules.KeyboardLight.Api.Facade;

namespace Tobii.EyeX.Interaction.Modules.KeyboardLight.Api.Fakes
{
    public class Zone : IZone
    {
        public string Description { get; set; }
        public int Location { get; set; }
        public int ZoneID { get; set; }
        public int CurrentBrightness { get; set; }
    }
}
