/*
 * Creates app-switching touchpad states by type and takes them back.
 */
namespace Tobii.EyeX.Interaction.Features.TouchpadAppSwitching
{
    public interface IAppSwitcherTouchpadStateFactory
    {
        T Create<T>();
        void Release(IAppSwitcherTouchpadState touchPadState);
    }
}
