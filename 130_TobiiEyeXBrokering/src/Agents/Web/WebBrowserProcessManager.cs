/*
 * Maps short browser names to executable process names and looks up running processes through an
 * injectable function, by default Process.GetProcessesByName. It then filters them to the
 * browser's main processes, choosing the filter by the first process's name. Chrome and Internet
 * Explorer keep processes with a non-empty main window title, Edge and Firefox keep all, and any
 * other name yields nothing.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;
using Tobii.EyeX.Common.PropertyBag;
using Tobii.EyeX.Foundation;
using Tobii.Interaction.Framework;

namespace Tobii.EyeX.Brokering.Agents.Web
{
    public class WebBrowserProcessManager : IWebBrowserProcessManager
    {
        /// <summary>
        /// The constants it refers to are compile-time constants, so declaring them below is fine.
        /// Keys match case-sensitively: "chrome" finds processes, while "Chrome" gives an empty
        /// result.
        /// </summary>
        private static readonly Dictionary<string, string> BrowserProcessNameTable = new Dictionary<string, string>
        {
            {"chrome", ChromeProcessName},
            {"edge", EdgeProcessName},
            {"firefox", FirefoxProcessName},
            {"ie", InternetExplorerProcessName}
        };
        private const string ChromeProcessName = "chrome";
        private const string EdgeProcessName = "MicrosoftEdge";
        private const string FirefoxProcessName = "firefox";
        private const string InternetExplorerProcessName = "iexplore";
        private readonly Func<string, IEnumerable<Process>> _getProcessesByName;

        /// <summary>
        /// Allows a different process lookup to be supplied in place of the system one.
        /// </summary>
        public WebBrowserProcessManager(Func<string, IEnumerable<Process>> getProcessesByName)
        {
            _getProcessesByName = getProcessesByName;
        }

        public WebBrowserProcessManager() : this(Process.GetProcessesByName)
        {
        }

        public IEnumerable<Process> GetProcessByBrowserName(string browserName)
        {
            string browserProcessName;
            if (!BrowserProcessNameTable.TryGetValue(browserName, out browserProcessName))
            {
                return Enumerable.Empty<Process>();
            }
            return _getProcessesByName(browserProcessName);
        }

        public Command CreateCommandForProcess(string clientId, CommandType commandType, string processId)
        {
            // The command body carries the agent id as AgentId and the target as TargetProcessId.
            return Command.Create(commandType,
                new PropertyBagBuilder().Add("AgentId", clientId).Add("TargetProcessId", processId).Build());
        }

        public IEnumerable<Process> GetMainProcessesForBrowser(IEnumerable<Process> processes)
        {
            // Materialized once so Any, First and Where do not each re-run the caller's
            // enumeration; as an iterator, none of this runs until the result is enumerated.
            processes = processes.ToList();
            if (!processes.Any())
            {
                yield break;
            }
            // Filter for Edge and Firefox that accepts every process.
            bool Condition(Process p)
            {
                return true;
            }
            Func<Process, bool> predicate;
            // The first process's name decides the filter for the whole list, so a mixed list is
            // filtered by the first process alone.
            switch (processes.First().ProcessName)
            {
                case ChromeProcessName:
                    predicate = ChromeTabIsActive;
                    break;
                case EdgeProcessName:
                case FirefoxProcessName:
                    predicate = Condition;
                    break;
                case InternetExplorerProcessName:
                    predicate = InternetExplorerTabIsActive;
                    break;
                default:
                    yield break;
            }
            foreach (var process in processes.Where(predicate))
            {
                yield return process;
            }
        }

        private static bool ChromeTabIsActive(Process process)
        {
            return !string.IsNullOrEmpty(process.MainWindowTitle);
        }

        private static bool InternetExplorerTabIsActive(Process process)
        {
            return !string.IsNullOrEmpty(process.MainWindowTitle);
        }
    }
}
