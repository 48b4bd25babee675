/*
 * Maps short browser names to OS process names and finds processes through a lookup function,
 * which defaults to Process.GetProcessesByName. GetMainProcessesForBrowser picks its filter from
 * the first process's name. Chrome and Internet Explorer processes count only when they have a
 * main window title, while all Edge and Firefox processes count. Any other name yields nothing.
 * CreateCommandForProcess builds a command whose body names the agent and the target process id.
 */
using System;
using System.Diagnostics;
using System.Collections.Generic;
using System.Linq;
using Tobii.EyeX.Common;
using Tobii.EyeX.Common.PropertyBag;
using Tobii.EyeX.Foundation;
using Tobii.Interaction.Framework;

namespace Tobii.EyeX.Brokering.Agents.Web
{
    public class WebBrowserProcessManager : IWebBrowserProcessManager
    {
        private const string ChromeProcessName = "chrome";
        private const string EdgeProcessName = "MicrosoftEdge";
        private const string FirefoxProcessName = "firefox";
        private const string InternetExplorerProcessName = "iexplore";

        private readonly Func<string, IEnumerable<Process>> _getProcessesByName;
        /// <summary>
        /// Keys match case-sensitively, so "Chrome" finds nothing. Values are process names without
        /// the .exe extension, as Process.GetProcessesByName expects.
        /// </summary>
        private static readonly Dictionary<string, string> BrowserProcessNameTable = new Dictionary<string, string>
        {
            { "chrome", ChromeProcessName },
            { "edge", EdgeProcessName },
            { "firefox", FirefoxProcessName },
            { "ie", InternetExplorerProcessName }
        };

        /// <summary>
        /// Lets the caller supply the process lookup in place of Process.GetProcessesByName.
        /// </summary>
        public WebBrowserProcessManager(Func<string, IEnumerable<Process>> getProcessesByName)
        {
            _getProcessesByName = getProcessesByName;
        }

        public WebBrowserProcessManager()
        {
            _getProcessesByName = Process.GetProcessesByName;
        }

        public IEnumerable<Process> GetProcessByBrowserName(string browserName)
        {
            string processName;
            // An unknown browser name yields an empty sequence rather than an error.
            if (!BrowserProcessNameTable.TryGetValue(browserName, out processName))
            {
                return Enumerable.Empty<Process>();
            }

            return _getProcessesByName(processName);
        }

        public Command CreateCommandForProcess(string clientId, CommandType commandType, string processId)
        {
            return Command.Create(
                commandType,
                new PropertyBagBuilder()
                    .Add("AgentId", clientId)
                    .Add("TargetProcessId", processId)
                    .Build());
        }

        public IEnumerable<Process> GetMainProcessesForBrowser(IEnumerable<Process> processes)
        {
            // Materializes the input once so that Any, First and Where don't enumerate it
            // repeatedly. Because this is an iterator, none of it runs until the result is
            // enumerated.
            processes = processes.ToList();
            if (!processes.Any())
            {
                yield break;
            }

            Func<Process, bool> filter;
            // Only the first process's name picks the filter, so a mixed list is filtered by that
            // one's rule. For two chrome processes with titles "" and "x", only the second is
            // yielded.
            switch (processes.First().ProcessName)
            {
                case ChromeProcessName:
                    filter = ChromeTabIsActive;
                    break;
                case EdgeProcessName:
                case FirefoxProcessName:
                    filter = p => true;
                    break;
                case InternetExplorerProcessName:
                    filter = InternetExplorerTabIsActive;
                    break;
                default:
                    yield break;
            }

            foreach (var result in processes.Where(filter))
            {
                yield return result;
            }
        }

        /// <summary>
        /// A non-empty main window title marks a process that owns a top-level window.
        /// </summary>
        private static bool ChromeTabIsActive(Process process)
        {
            return !String.IsNullOrEmpty(process.MainWindowTitle);
        }

        private static bool InternetExplorerTabIsActive(Process process)
        {
            return !String.IsNullOrEmpty(process.MainWindowTitle);
        }
    }
}
