namespace Tobii.Cx.Popup.Common.ServiceBase.Contracts
{
    /// <summary>
    /// The kind of a .NET Framework installation. Net in a range accepts any kind.
    /// </summary>
    public enum DotNetVersionType
    {
        Unknown,
        Net,
        DotNet40Full
    }
}
