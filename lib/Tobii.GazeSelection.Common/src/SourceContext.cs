namespace Tobii.GazeSelection.Common
{
    /// <summary>
    /// Where the gaze data comes from. EyeAssist and Tec are the names the -source argument uses
    /// (EYEX, TEC); they are the same sources as EyeX and TecServices. Unified, an engine not
    /// available to this program, is no source.
    /// </summary>
    public enum SourceContext
    {
        None,
        EyeX,
        TecServices,
        EyeAssist = EyeX,
        Tec = TecServices,
        Unified = None
    }

    /// <summary>
    /// Where the gaze keyboard is docked; NotSpecified when a launch gives no side, None when no
    /// keyboard is to be shown.
    /// </summary>
    public enum KeyboardDockSide
    {
        NotSpecified,
        None,
        Top,
        Bottom
    }
}
