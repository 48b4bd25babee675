/*
 * Describes a brightness API to load by its path, name and DLL name.
 */
namespace Tobii.EyeX.Interaction.Core.Constraints
{
    public interface ILoadBrightnessApiInfo
    {
        string Path { get; }
        string Name { get; }
        string DllName { get; }
    }
}
