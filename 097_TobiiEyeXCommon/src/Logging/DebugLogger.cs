namespace Tobii.EyeX.Common.Logging
{
    /// <summary>
    /// Writes every message to the debug output.
    /// </summary>
    public class DebugLogger : LoggerBase
    {
        public override void Log(string message)
        {
            System.Diagnostics.Debug.WriteLine(message);
        }
    }
}
