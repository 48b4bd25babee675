/*
 * Narrows zone brightness requests to those that changed, and can forget every remembered level.
 */
using System.Collections.Generic;

namespace Tobii.EyeX.Interaction.Modules.KeyboardLight.Api.Facade
{
    public interface IZoneBrightnessCache
    {
        IEnumerable<IZoneBrightness> SetBrightnessToZones(IEnumerable<IZoneBrightness> zoneBrightness);
        void ResetCache();
    }
}
