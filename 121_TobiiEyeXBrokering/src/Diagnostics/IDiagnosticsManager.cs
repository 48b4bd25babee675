namespace Tobii.EyeX.Brokering.Diagnostics
{
    /// <summary>
    /// Tells the connected diagnostics tools that the interaction world has changed.
    /// </summary>
    public interface IDiagnosticsManager
    {
        void NotifyWorldUpdated();
    }
}
