/*
 * Spaced rank levels; ValueStateComponentBase starts at Generic, 2000, and Forced sits at 10000.
 */
namespace Tobii.EyeX.Framework.States.Components 
{
    public enum StateComponentRank
    {
        Fallback = 1000,
        Generic = 2000,
        Specialized = 3000,
        Forced = 10000
    }
}
