/*
 * Resolution outcomes; zero is Unknown, the initial status of StateComponentResolveResult.
 */
namespace Tobii.EyeX.Framework.States.Components
{
    public enum StateComponentResolveStatus
    {
        Unknown = 0,
        Success = 1,
        NoComponentsEligible = 2,
        NoComponentsProvideNeededPaths = 3,
    }
}
