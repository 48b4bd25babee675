/*
 * Callback that takes one InteractionObject message and returns nothing.
 */
namespace Tobii.EyeX.Client
{
    public delegate void MessageHandler(InteractionObject message);
}
