/*
 * Holds the property bag key from which the browser name is read.
 */
namespace Tobii.EyeX.Brokering.Agents.Web
{
    public static class WebLiterals
    {
        public const string BrowserName = "BrowserName";
    }
}
