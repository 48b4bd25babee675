/*
 * One blurrable surface that can blur, unblur, set bounds and be dismissed.
 */
namespace Tobii.EyeX.Interaction.Modules.Presence
{
	using System.Drawing;

	public interface IBlurScreen
	{
		void Blur();
		void Unblur();
		void SetBounds(Rectangle diuBounds);
		void Dismiss();
	}
}
