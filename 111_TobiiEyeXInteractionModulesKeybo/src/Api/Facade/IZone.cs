/*
 * Read-only view of a light zone: its description, location and ID.
 */
namespace Tobii.EyeX.Interaction.Modules.KeyboardLight.Api.Facade
{
    public interface IZone
    {
        string Description { get; }
        int Location { get; }
        int ZoneID { get; }
    }
}
