namespace Tobii.EyeX.Interaction.Foundation.InternalEvents
{
    /// <summary>
    /// Event sent internally to indicate a change in the three finger touchpad gesture
    /// </summary>
    public class TouchpadThreeFingerEvent {
        public enum EventType {
            Activation,
            Motion
        }
        

        /// <summary>
        /// Instances come only from CreateActivation and CreateMotion, one for each EventType.
        /// </summary>
        private TouchpadThreeFingerEvent(EventType type) {
            Type = type;
        }
    
        /// <summary>
        /// Type of event
        /// </summary>
        public EventType Type { get; }

        public static TouchpadThreeFingerEvent CreateActivation() {
            return new TouchpadThreeFingerEvent(EventType.Activation);
        }

        public static TouchpadThreeFingerEvent CreateMotion() {
            return new TouchpadThreeFingerEvent(EventType.Motion);
        }
    }
}
