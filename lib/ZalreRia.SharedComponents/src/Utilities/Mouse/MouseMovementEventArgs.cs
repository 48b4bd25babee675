namespace ZalreRia.SharedComponents.Utilities.Mouse
{
    /// <summary>
    /// Tells whether the user is moving the physical mouse.
    /// </summary>
    public class MouseMovementEventArgs : System.EventArgs
    {
        public MouseMovementEventArgs(bool isMoving)
        {
            IsMoving = isMoving;
        }

        public bool IsMoving { get; private set; }
    }
}
