namespace Frontend.Services
{
    /// <summary>
    /// Gives the address of the licence text to show.
    /// </summary>
    public interface IEulaLinkManager
    {
        string GetLink();
    }
}
