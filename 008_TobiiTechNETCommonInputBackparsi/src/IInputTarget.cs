namespace Tobii.Tech.NETCommon.Input.BackparsingEngine
{
    /// <summary>
    /// Target of both the mouse moves and the history updates of an input engine.
    /// </summary>
    public interface IInputTarget : IMouseMoveTarget, IDiscreteInputTarget
    {
    }
}
