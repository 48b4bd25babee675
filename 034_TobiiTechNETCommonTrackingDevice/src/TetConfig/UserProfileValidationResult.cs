/*
 * Holds whether a profile check failed and which characters were rejected.
 */
namespace Tobii.Tech.NETCommon.TrackingDevice.TetConfig
{
    public class UserProfileValidationResult
    {
        public bool IsError { get; set; }
        public char[] InvalidCharacters { get; set; }
    }
}
