/*
 * Contract for driving remote test modules: a module is first registered by id, and then commands
 * are sent to it, most of them naming an item by integration id plus IntegrationType. Each command
 * gives back a TestCommandResponse, and TimeoutMilliSecondsToWaitForResponse bounds how long each
 * one waits.
 */
using System;
using Tobii.EyeTracking.Integration.Framework.Internal;
using Tobii.EyeTracking.Integration.Framework.IntegrationId;

namespace Tobii.EyeTracking.Integration.Framework.Client
{
    public interface IIntegrationTestClient : IDisposable
    {
        int TimeoutMilliSecondsToWaitForResponse { get; set; }

        /// <summary>
        /// In IntegrationTestClient, commands for a module that was never added here return Error
        /// without being sent.
        /// </summary>
        TestCommandResponse TryAddTestModule(string testModuleId);

        TestCommandResponse TryClickOnItem(string testModuleId, string integrationId, IntegrationType type);
        TestCommandResponse TryGetTestModuleState(string testModuleId, string integrationId, IntegrationType type);
        TestCommandResponse TryGetItemStateBy(string testModuleId, string integrationId, IntegrationType type, FindBy findBy);
        TestCommandResponse TryVerifyTextInItem(string testModuleId, string integrationId, IntegrationType type);
        TestCommandResponse RaiseMouseEnterEvent(string testModuleId, string integrationId, IntegrationType type);
        TestCommandResponse TryToSetValueInItem(string testModuleId, string integrationId, IntegrationType type, string text);

        TestCommandResponse TryAction(string testModuleId, TestAction action, object arguments);
        TestCommandResponse TryActionInItem(string testModuleId, TestAction action, string integrationId, IntegrationType type, object arguments);
    }
}
