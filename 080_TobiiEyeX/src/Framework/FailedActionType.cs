namespace Tobii.EyeX.Framework
{
    /// <summary>
    /// Describes the type of a failed action.
    /// </summary>
    [System.CLSCompliant(true)]
    public enum FailedActionType
    {
        /// <summary>
        /// Numbers are exchanged with the engine. Keep them fixed and add new ones after 7.
        /// </summary>
        ActivationNoHit = 1,
        PanNoHit = 2,
        ZoomNoHit = 3,
        ActivationDuringNoTracking = 4,
        PanDuringNoTracking = 5,
        ZoomDuringNoTracking = 6,
        ActivationSmallItems = 7
    }
}
