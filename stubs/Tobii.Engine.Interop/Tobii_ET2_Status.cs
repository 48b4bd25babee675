// Stands in for Tobii.Engine.Interop's tracker-status values, which the engine publishes on its
// performance counter (only "not connected" is used).
namespace Tobii.Engine.Interop
{
    public enum Tobii_ET2_Status
    {
        ET2STATUS_INTEGER_NOT_CONNECTED
    }
}
