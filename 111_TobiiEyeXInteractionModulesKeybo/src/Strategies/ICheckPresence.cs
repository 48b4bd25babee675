/*
 * Reports current user presence and starts or stops the checking.
 */
using Tobii.Interaction.Framework;

namespace Tobii.EyeX.Interaction.Modules.KeyboardLight.Strategies
{
    public interface ICheckPresence
    {
        UserPresence Current { get; }
        void Run();
        void Stop();
    }
}
