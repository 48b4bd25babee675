/*
 * Holds the property key under which clients send the browser name.
 */
namespace Tobii.EyeX.Brokering.Agents.Web
{
    public static class WebLiterals
    {
        public const string BrowserName = "BrowserName";
    }
}
