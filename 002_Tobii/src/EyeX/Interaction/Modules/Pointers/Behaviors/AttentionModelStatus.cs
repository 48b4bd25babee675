/*
 * Result of processing an attention model: ok, invalid signal, or error.
 */
namespace Tobii.EyeX.Interaction.Modules.Pointers.Behaviors
{
    public enum AttentionModelStatus
    {
        AttentionModelStatusOk,
        AttentionModelStatusInvalidSignal,
        AttentionModelStatusError
    }
}
