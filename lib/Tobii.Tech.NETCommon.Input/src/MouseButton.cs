namespace Tobii.Tech.NETCommon.Input
{
    public enum MouseButton
    {
        Left, Right, Middle, XButton1, XButton2,
        Primary = Left, Secondary = Right, XBUTTON1 = XButton1, XBUTTON2 = XButton2,
    }
}
