namespace Tobii.EyeX.Framework
{
    /// <summary>
    /// Sent via the <see cref="EyeXHost.ExecuteAction"/> function.
    /// Every ActionType specifies the name of its accompanying data (a float, vector, mask, etc.)
    /// </summary>
    [System.CLSCompliant(true)]
    public enum ActionType
    {

        /// <summary>
        /// Fire an Activated event when activatable items match the action.
        /// </summary>
        Activate = 1,

        /// <summary>
        /// Activation mode state is on when activatable items match the action.
        /// </summary>
        ActivationModeOn = 2,

        /// <summary>
        /// Activation mode state is off when activatable items match the action.
        /// </summary>
        ActivationModeOff = 3,

        /// <summary>
        /// Begins a pan when pannable items match the action. Illegal if panning is already in progress.
        /// </summary>
        PanningBegin = 4,

        /// <summary>
        /// End panning when pannable items match the action. Illegal if no panning is in progress.
        /// </summary>
        PanningEnd = 5,

        /// <summary>
        /// When pannable items match the action, do a panning step according to the given vector and duration.
        /// Illegal if panning is in progress.
        /// </summary>
        PanningStep = 6,

        /// <summary>
        /// Activates the next zoom level when zoomable items match the action.
        /// </summary>
        ZoomIn = 7,

        /// <summary>
        /// Activates the previous zoom level when zoomable items match the action.
        /// </summary>
        ZoomOut = 8,

        /// <summary>
        /// If the item with interaction focus is pannable, this command will toggle on/off hands free panning.
        /// If the item is not pannable, a PannableEvent will be fired with "Failed" status indicating that hands free panning was not enabled.
        /// </summary>
        PanningToggleHandsFree = 9
    }
}
