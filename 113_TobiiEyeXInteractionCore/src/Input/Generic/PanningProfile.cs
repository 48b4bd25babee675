namespace Tobii.EyeX.Interaction.Core.Input.Generic
{
    /// <summary>
    /// How a pan method scrolls, as named in the scrolling rules (ScrollingMapping.xml): the
    /// factory prefers MovingAggressive, then Incremental, then the StaticFast/StaticNormal pair.
    /// Vertical is what unreadable text in the rules falls back to. (Not the engine's panning
    /// profile of Tobii.Interaction.Framework, which this namespace's name hides here.)
    /// </summary>
    public enum PanningProfile
    {
        Vertical,
        StaticFast,
        StaticNormal,
        MovingAggressive,
        Incremental
    }
}
