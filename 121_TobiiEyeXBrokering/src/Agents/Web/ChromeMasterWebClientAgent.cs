/*
 * Once the agent is initialized, asks the broker about each Chrome process running at that moment.
 * It dispatches one QueryProcessRegistrationStatus command per process, carrying this agent's
 * ClientId and the target process ID. Processes started later are not picked up here.
 */
using System;
using System.Diagnostics;
using Tobii.EyeX.Brokering.Communication;
using Tobii.EyeX.Brokering.Serializers;
using Tobii.Experience.Logging.Abstractions;
using Tobii.EyeX.Common.PropertyBag;
using Tobii.Tech.NETCommon.Timing;
using Tobii.EyeX.Framework;
using Tobii.EyeX.Framework.States;
using Tobii.EyeX.Foundation;
using Tobii.Interaction.Framework;

namespace Tobii.EyeX.Brokering.Agents.Web
{
    public class ChromeMasterWebClientAgent : MasterWebClientAgent
    {
        public ChromeMasterWebClientAgent(IClientConnection connection, IMessageSerializer serializer,
            ICommandManager commandManager, IStateManager stateManager, ITimestamper timestamper)
            : base(connection, serializer, commandManager, stateManager, timestamper)
        {
        }

        protected override async void OnInitialized()
        {
            // Base initialization runs before any query is sent.
            base.OnInitialized();

            try
            {
                foreach (var process in Process.GetProcessesByName("chrome"))
                {
                    var command = InteractionObjectFactory.CreateObject<Command>(new PropertyBagBuilder
                    {
                        { "CommandType", CommandType.QueryProcessRegistrationStatus },
                        { "Data", new PropertyBagBuilder { { "AgentId", ClientId }, { "TargetProcessId", process.Id.ToString() } } }
                    }
                    .Build());

                    // Each dispatch is awaited before the next command is built, so queries go out
                    // one at a time. The first failure jumps to the catch and skips the remaining
                    // processes.
                    await DispatchCommand(command);
                }
            }
            catch (Exception e)
            {
                this.LogWarning("Query process registration status failed", e);
            }
        }
    }
}
