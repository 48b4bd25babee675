/*
 * Starts or stops gesture detection in the driver through one two-way function code, building the
 * payload from caller settings or a default value and returning the driver's result.
 */
using System.Runtime.InteropServices;
using System.Threading.Tasks;
using Tobii.EyeX.Interaction.PtpDriverClient.DriverContract;

namespace Tobii.EyeX.Interaction.PtpDriverClient.DriverCommands
{
    public class StartStopCommand :
        DriverTwoWayCommand<GestureDetectionStartStopPayload, GestureDetectionStartStopResult>
    {
        public StartStopCommand(SafeHandle handle)
            : base(handle, FunctionCode.StartStopGestureDetection)
        {
        }

        public override Task<GestureDetectionStartStopResult> ExecuteAsync(GestureDetectionStartStopPayload param)
        {
            return null;
        }

        public Task<GestureDetectionStartStopResult> StartAsync(int currentUserDoubleClickTimedMs, int heldDurationMs,
            double dragDistanceThresholdMm, double dragVelocityThresholdMmPerSecond)
        {
            // Calls the base implementation directly; the payload converts the millimetre
            // thresholds into the driver's integer units.
            return base.ExecuteAsync(new GestureDetectionStartStopPayload(currentUserDoubleClickTimedMs, heldDurationMs, dragDistanceThresholdMm, dragVelocityThresholdMmPerSecond));
        }

        public Task<GestureDetectionStartStopResult> StopAsync()
        {
            // A default payload has every field zero, including the active flag, which is what
            // distinguishes stop from start.
            return base.ExecuteAsync(new GestureDetectionStartStopPayload());
        }
    }
}
