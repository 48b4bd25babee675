using System;
using System.Collections.Generic;
using Tobii.EyeTracking.Integration.Framework.Client;
using Tobii.EyeTracking.Integration.Framework.IntegrationId;
using Tobii.EyeTracking.Integration.Framework.TestModule;
using Tobii.Interaction;
using Xunit;

// The engine stand-in is one store for the whole process.
[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace Tobii.EyeTracking.Integration.Framework.Tests
{
    /// <summary>
    /// A test runner's client and an application's command messenger, each on its own connection to
    /// the in-process engine of stubs/Tobii.EyeX.Client.Interop.
    /// </summary>
    public class IntegrationTestClientTests
    {
        public class ButtonModule : IDisposable
        {
            public ButtonModule(string testModuleId, Result clickResult)
            {
                TestModuleId = testModuleId;
                _clickResult = clickResult;
            }

            private readonly Result _clickResult;
            public string TestModuleId { get; }
            public readonly List<string> Clicked = new List<string>();

            public void ClickItem(string integrationId, IntegrationType type)
            {
                Clicked.Add($"{integrationId} {type}");
                if (_clickResult != Result.Success)
                {
                    throw new IntegrationException(_clickResult);
                }
            }

            public void Dispose()
            {
            }
        }

        [Theory]
        [InlineData("Settings", Result.Success)]
        [InlineData("Calibration", Result.ClickItemError)]
        public void A_click_command_reaches_the_applications_test_module_and_its_result_comes_back(string testModuleId, Result clickResult)
        {
            var module = new ButtonModule(testModuleId, clickResult);
            using (var runnerHost = new Host())
            using (var applicationHost = new Host())
            using (var messenger = new CommandMessenger(applicationHost.Context))
            using (var client = new IntegrationTestClient(runnerHost, "runner") { TimeoutMilliSecondsToWaitForResponse = 10000 })
            {
                messenger.RegisterTestModule(module);
                messenger.Run();

                Assert.Equal(Result.Success, client.TryAddTestModule(testModuleId).Result);
                var response = client.TryClickOnItem(testModuleId, "okButton", IntegrationType.Button);

                Assert.Equal(clickResult, response.Result);
                Assert.Equal("runner:1", response.CommandId);
                Assert.Equal(new[] { "okButton Button" }, module.Clicked);
            }
        }
    }
}
