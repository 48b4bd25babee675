using System.Collections.Generic;
using System.Threading.Tasks;

namespace Tobii.EyeX.Interaction.Core.Utils
{
    /// <summary>
    /// Lists the installed and active drivers of the company's devices.
    /// </summary>
    public interface IWindowsDriverHelper
    {
        Task<List<WindowsDriverInfo>> RetrieveInstalledActiveTobiiDrivers();
    }
}
