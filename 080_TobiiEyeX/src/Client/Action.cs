/*
 * Declares a parameterless, void-returning delegate that is visible only inside this assembly.
 */
namespace Tobii.EyeX.Client
{
    internal delegate void Action();
}
