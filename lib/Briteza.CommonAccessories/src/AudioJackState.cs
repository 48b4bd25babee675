namespace Briteza.CommonAccessories
{
    /// <summary>
    /// Unknown when the accessory can't be asked.
    /// </summary>
    public enum AudioJackState
    {
        Unknown,
        Plugged,
        Unplugged
    }
}
