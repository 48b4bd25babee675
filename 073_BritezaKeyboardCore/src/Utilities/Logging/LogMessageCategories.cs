namespace Briteza.Keyboard.Core.Utilities.Logging
{
    /// <summary>
    /// The area of the keyboard a log message comes from.
    /// </summary>
    public enum LogMessageCategories
    {
        Key
    }
}
