/*
 * Contract for telling eye tracking whether a client is connected and whether the session is
 * unlocked.
 */
namespace Tobii.EyeX.EyeTracking
{
    public interface IEyeTrackingSession
    {
        void SetClientConnected(bool connected);

        void SetSessionUnlocked(bool unlocked);
    }
}
