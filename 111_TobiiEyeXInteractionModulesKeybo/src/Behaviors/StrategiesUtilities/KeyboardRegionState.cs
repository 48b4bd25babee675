/*
 * A value type that groups a main, a left and a right keyboard region. All three are set together
 * through the constructor and cannot be changed from outside.
 */
namespace Tobii.EyeX.Interaction.Modules.KeyboardLight.Behaviors.StrategiesUtilities
{
    public struct KeyboardRegionState
    {
        public KeyboardRegion LeftKeyboardRegion { get; private set; }
        public KeyboardRegion RightKeyboardRegion { get; private set; }
        public KeyboardRegion MainKeyboardRegion { get; private set; }

        /// <summary>
        /// The argument order is main, left, right, which is not the order in which the properties
        /// are declared.
        /// </summary>
        public KeyboardRegionState(KeyboardRegion mainKr, KeyboardRegion leftKr, KeyboardRegion rightKr)
        {
            MainKeyboardRegion = mainKr;
            LeftKeyboardRegion = leftKr;
            RightKeyboardRegion = rightKr;
        }
    }
}
