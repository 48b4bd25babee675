/*
 * Contract for per-zone light brightness. Callers Initialize, push levels for one or many zones
 * and get results, then Release. It also exposes global min and max levels, dim and go-dark flags
 * with change events, and grouped zone lists.
 */
using System;
using System.Collections.Generic;

namespace Tobii.EyeX.Interaction.Modules.KeyboardLight.Api.Facade
{
    public interface IBrightnessControlApi
    {
        int GlobalMaxBrightness { get; }
        bool IsDimAlwaysEnabled { get; }
        bool IsGoDarkEnabled { get; }
        int GlobalMinBrightness { get; }
        IEnumerable<IZone> Zones { get; }

        void Initialize();
        void Release();

        IResult SetBrightnessToZone(IZoneBrightness zoneBrightnessInfo);
        IList<IResult> SetBrightnessToZones(IEnumerable<IZoneBrightness> zoneBrightnessInfo);

        event EventHandler GoDarkChanged;
        event EventHandler DimChanged;

        IList<IZone> GetZonesForkeyboardAndLogo();
        IList<IZone> GetZonesForChassiLights();
        IList<IZone> GetZonesForKeyboard();
        IList<IZone> GetAllZonesExceptKeyboard();
    }
}
