namespace Tobii.EyeX.Core.Nodes.Panning
{
    /// <summary>
    /// What the pan input asks of a region: speed up while the pan is held, slow down after it is
    /// released, or stop at once.
    /// </summary>
    internal enum PanInputMode
    {
        Accelerating,
        Decelerating,
        Breaking
    }
}
