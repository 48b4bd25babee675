namespace Tobii.EyeX.Interaction.Foundation.Input.Mouse
{
    /// <summary>
    /// Hides the cursor while any registered client asks for it.
    /// </summary>
    public interface ICursorConcealManager
    {
        bool IsHidden { get; }

        void Register(IConcealMouse client);

        void Unregister(IConcealMouse client);
    }
}
