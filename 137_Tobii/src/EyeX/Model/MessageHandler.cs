namespace Tobii.EyeX.Model
{
    /// <summary>
    /// Prototype of the message receiver function.
    /// </summary>
    /// <returns>void</returns>
    public delegate void MessageHandler(InteractionObject message);
}
