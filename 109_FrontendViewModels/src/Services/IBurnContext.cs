namespace Frontend.Services
{
    /// <summary>
    /// Information about the bundle being installed.
    /// </summary>
    public interface IBurnContext
    {
        string ProductTitle { get; }
    }
}
