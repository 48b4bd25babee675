namespace Tobii.EyeX.Common.Win32
{
    /// <summary>
    /// The session facts WTSQuerySessionInformation is asked for (WTS_INFO_CLASS values).
    /// </summary>
    public enum WtsInfoClass
    {
        WTSUserName = 5,
        WTSDomainName = 7,
    }
}
