namespace ZalreRia.EyeAssist.Client.Settings
{
    using System;
    using System.Runtime.Serialization;

    /// <summary>
    /// Whether the user is moving the mouse, which overrides gaze interaction while it lasts.
    /// </summary>
    [DataContract]
    public class MouseMovementClientEventArgs : EventArgs
    {
        public MouseMovementClientEventArgs(bool isMoving)
        {
            IsMoving = isMoving;
        }

        [DataMember]
        public bool IsMoving { get; private set; }
    }
}
