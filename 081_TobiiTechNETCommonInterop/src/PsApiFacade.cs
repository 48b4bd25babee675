namespace Tobii.Tech.NETCommon.Interop
{
    /// <summary>
    /// A facade class wrapping the PsApi dll; registered in the containers, no member is called yet.
    /// </summary>
    public abstract class PsApiFacade
    {
    }

    /// <summary>
    /// A implementation for the PsApi dll
    /// </summary>
    public sealed class PsApi : PsApiFacade
    {
    }
}
