namespace Tobii.EyeX.Interaction.Modules.WindowsCore
{
    /// <summary>
    /// The module's shared kernel32 helper, one instance for every component (the installer registers it as a
    /// singleton). No component the module builds calls it.
    /// </summary>
    internal sealed class Kernel32Ext
    {
    }
}
