/*
 * Common shape of a control pattern: its ID, native object and support flag.
 */
namespace Briteza.ElementDetection.Models.UIAutomation.Patterns
{
    public interface IPattern
    {
        int Id { get; }

        object NativePattern { get; }

        bool IsSupported { get; }
    }
}
