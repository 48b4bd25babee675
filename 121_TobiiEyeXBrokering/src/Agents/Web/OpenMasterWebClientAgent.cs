/*
 * Master web agent that has no real client connection and follows Chrome, Internet Explorer and
 * Firefox processes over their whole life. At initialization it queries registration status for
 * each running instance. It then attaches one ProcessHelper per browser, whose start and exit
 * notifications send registration or removal queries. Authentication depends only on developer
 * mode, every slave ID is accepted and each slave gets a fresh random ID.
 */
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Threading.Tasks;
using Tobii.EyeX.Brokering.Communication;
using Tobii.EyeX.Brokering.Communication.WebSockets;
using Tobii.EyeX.Common.PropertyBag;
using Tobii.Tech.NETCommon.Timing;
using Tobii.EyeX.Framework;
using Tobii.EyeX.Framework.States;
using Tobii.EyeX.Foundation;
using Tobii.Interaction.Framework;
using System;

namespace Tobii.EyeX.Brokering.Agents.Web
{
    public class OpenMasterWebClientAgent : MasterWebClientAgent
    {
        /// <summary>
        /// Holds one helper per browser name; it is filled in OnInitialized and each helper is
        /// stopped in DisposeManagedResources.
        /// </summary>
        private readonly List<ProcessHelper> _processHelpers = new List<ProcessHelper>();

        /// <summary>
        /// Passes the nested DummyConnection and a null serializer to the base.
        /// </summary>
        public OpenMasterWebClientAgent(ICommandManager commandManager, IStateManager stateManager, ITimestamper timestamper)
            : base(new DummyConnection(), null, commandManager, stateManager, timestamper)
        {
        }

        protected override void OnInitialized()
        {
            var processes = new[] { "chrome", "iexplore", "firefox" };
            
            foreach (var process in processes)
            {
                foreach (var instance in Process.GetProcessesByName(process))
                {
                    SendQueryRegistrationCommandForProcess(CommandType.QueryProcessRegistrationStatus, instance.Id.ToString());
                }

                // The helper name gets ".exe" appended, which ProcessNotifier strips again before
                // looking processes up. Its first poll also reports instances already queried
                // above, so those can be queried a second time.
                var helper = new ProcessHelper(process + ".exe");
                helper.Started += (sender, args) => SendQueryRegistrationCommandForProcess(CommandType.QueryProcessRegistrationStatus, args.ProcessId);
                helper.Terminated += (sender, args) => SendQueryRegistrationCommandForProcess(CommandType.QueryProcessRemoveStatus, args.ProcessId);

                _processHelpers.Add(helper);
            }

            // Base initialization runs only after all helpers are watching.
            base.OnInitialized();
        }

        /// <summary>
        /// Builds the same command shape as the Chrome agent, with the type chosen by the caller:
        /// QueryProcessRegistrationStatus on start and QueryProcessRemoveStatus on exit.
        /// </summary>
        private Task<AsyncData> SendQueryRegistrationCommandForProcess(CommandType commandType, string processId)
        {
            var command = InteractionObjectFactory.CreateObject<Command>(new PropertyBagBuilder
            {
                { "CommandType", commandType },
                { "Data", new PropertyBagBuilder { { "AgentId", ClientId }, { "TargetProcessId", processId } } }
            }
            .Build());

            return DispatchCommand(command);
        }

        protected override bool CanBeAuthenticated(Uri origin, string token)
        {
            return DeveloperModeIsEnabled;
        }

        protected override Authentication CheckUserAuthenticationStatus(Uri origin, string token)
        {
            // Every origin and token is reported as authenticated.
            return new Authentication(AuthenticationStatus.IsAuthenticated, false, string.Empty);
        }

        protected override bool TryCreateSlave(out SlaveWebClientAgent slave, WebSocketClientConnection slaveConnection, string token)
        {
            // All slaves share a common technology stack, more-or-less, and we consider them nameless.
            slaveConnection.AgentId = Guid.NewGuid().ToString("D");

            // The ID is set before the base call so the slave is created with it; format "D" gives
            // 32 hex digits in hyphenated 8-4-4-4-12 groups.
            if (!base.TryCreateSlave(out slave, slaveConnection, token))
            {
                return false;
            }

            return true;
        }

        protected override void DisposeManagedResources()
        {
            foreach (var processHelper in _processHelpers)
            {
                processHelper.Dispose();
            }

            base.DisposeManagedResources();
        }

        protected override bool IsValidSlaveId(string slaveId)
        {
            // All slaves are welcome in the open case.
            return true;
        }

        private class DummyConnection : ClientConnectionBase
        {
            public DummyConnection()
                : base("*")
            {
            }

            public override void SendData(Stream data)
            {
                throw new System.NotImplementedException();
            }
        }
    }
}
