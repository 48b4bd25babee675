namespace Tobii.EyeX.Client
{
    /// <summary>
    /// Represents a method which is called when a message notification is delivered.
    /// </summary>
    /// <param name="message">Message</param>
    public delegate void MessageHandler(InteractionObject message);
}
