/*
 * Lists the outcomes an attention model's processing step can report.
 */
namespace Tobii.EyeX.Interaction.Modules.Pointers.Behaviors {
	public enum AttentionModelStatus {
		AttentionModelStatusOk,
		AttentionModelStatusInvalidSignal,
		AttentionModelStatusError
	}
}
