/*
 * Feature that reports whether it is running and whether re-enrollment is needed.
 */
namespace Tobii.EyeX.Interaction.Modules.Presence
{
	using Tobii.EyeX.Interaction.Core;

	public interface IFaceIdFeature : IKnowIfRunning
	{
		bool IsReEnrollmentNeeded { get; }
	}
}
