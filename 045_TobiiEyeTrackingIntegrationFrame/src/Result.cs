/*
 * Outcome codes carried in responses; failures on the client side are reported as Timeout or
 * Error.
 */
namespace Tobii.EyeTracking.Integration.Framework
{
    public enum Result
    {
        Success = 0,
        NotSupported = 1,
        NotAvailable = 2,
        Error = 3,
        ItemStateError = 4,
        ClickItemError = 5,
        MatchTextError = 6,
        SetItemTextError = 7,
        Timeout = 8,
    }
}
