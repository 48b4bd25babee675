/*
 * Declares browser process lookup by browser name, building a command aimed at one process for a
 * client, and narrowing a browser's processes to its main ones.
 */
using System.Collections.Generic;
using System.Diagnostics;
using Tobii.EyeX.Foundation;
using Tobii.Interaction.Framework;

namespace Tobii.EyeX.Brokering.Agents.Web
{
    public interface IWebBrowserProcessManager
    {
        IEnumerable<Process> GetProcessByBrowserName(string browserName);
        Command CreateCommandForProcess(string clientId, CommandType commandType, string processId);
        IEnumerable<Process> GetMainProcessesForBrowser(IEnumerable<Process> processes);
    }
}
