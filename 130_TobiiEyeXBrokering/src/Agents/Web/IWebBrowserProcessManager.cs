/*
 * Abstracts browser process handling: finding processes for a browser name, narrowing them to main
 * processes, and building a command aimed at one process id.
 */
using System.Collections.Generic;
using System.Diagnostics;
using Tobii.EyeX.Common.PropertyBag;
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
