namespace Tobii.Tech.NETCommon.Input.Mouse
{
    public enum ScrollDirection
    {
        Vertical,
        Horizontal,
    }
}
