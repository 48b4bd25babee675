/*
 * Process image architectures: Unknown is the zero default, then X86 and X64.
 */
namespace Tobii.EyeX.Interaction.Core.Processes
{
    public enum ProcessImageType
    {
        Unknown,
        X86,
        X64
    }
}
