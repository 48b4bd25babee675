namespace Frontend.Diagnostics
{
    /// <summary>
    /// Flow diagnostics log; messages are composite format strings.
    /// </summary>
    public interface ILogger
    {
        void Information(string message, params object[] args);

        void Error(string message, params object[] args);
    }
}
