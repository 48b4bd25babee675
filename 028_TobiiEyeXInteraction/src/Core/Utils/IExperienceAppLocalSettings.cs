/*
 * One read-only flag named HasQuitOption for experience app local settings.
 */
namespace Tobii.EyeX.Interaction.Core.Utils
{
	public interface IExperienceAppLocalSettings
	{
		bool HasQuitOption { get; }
	}
}
