using System.Threading.Tasks;

namespace Tobii.EyeX.Interaction.Core.Utils
{
    /// <summary>
    /// Reads facts about the companion app installed from the store.
    /// </summary>
    public interface IWindowsStoreAppHelper
    {
        Task<string> RetrieveExperienceAppInstallDate();
    }
}
