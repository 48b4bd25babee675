/*
 * Web request codes, numbered from 10000000 so agents can tell them apart by range.
 */
namespace Tobii.EyeX.Brokering.Agents.Web
{
    public enum WebRequestType
    {
        RegisterSlaves = 10000000,
        UnregisterSlaves,
        UpdateActiveSlaves,
        TimeSync,
        SetVisibility,
        SetBrowserName,
        LogStatistics
    }
}
