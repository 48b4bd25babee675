/*
 * Outcome of one brightness call: an error code and a success flag.
 */
namespace Tobii.EyeX.Interaction.Modules.KeyboardLight.Api.Facade
{
    public interface IResult
    {
        int ErrorCode { get; }
        bool Success { get; }
    }
}
