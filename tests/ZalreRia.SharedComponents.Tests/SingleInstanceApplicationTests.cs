using System;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using Xunit;
using ZalreRia.SharedComponents.Application;

namespace ZalreRia.SharedComponents.Tests
{
    public class SingleInstanceApplicationTests
    {
        [Fact]
        public async Task SecondInstanceForwardsItsArgumentsToTheRunningOneAndDoesNotRun()
        {
            var name = "ZalreRia.SharedComponents.Tests_" + Guid.NewGuid().ToString("N");
            var first = new Application();
            var firstRun = Task.Run(() => first.RunAsSingleInstance(name, new[] { "--first" }));
            Assert.True(first.IsRunning.Wait(TimeSpan.FromSeconds(10)));

            var second = new Application();
            var exitCode = second.RunAsSingleInstance(name, new[] { "--lang", "sv-SE" });

            Assert.True(first.HasReceived.Wait(TimeSpan.FromSeconds(10)));
            Assert.Equal(new[] { "--lang", "sv-SE" }, first.ForwardedArguments);
            Assert.Equal(0, exitCode);
            Assert.False(second.IsRunning.IsSet);

            first.Shutdown();
            Assert.Equal(3, await firstRun);
        }

        /// <summary>
        /// Handles forwarded arguments the way the programs do: through ProcessArguments.
        /// </summary>
        private sealed class Application : ISingleInstanceApplication
        {
            private readonly ManualResetEventSlim _shutdown = new ManualResetEventSlim();
            private ArgumentInputDispatcher _dispatcher;

            public ManualResetEventSlim IsRunning { get; } = new ManualResetEventSlim();

            public ManualResetEventSlim HasReceived { get; } = new ManualResetEventSlim();

            public string[] ForwardedArguments { get; private set; }

            public void ProcessArguments(bool isForwarding, string[] args)
            {
                if (isForwarding)
                {
                    ForwardedArguments = args;
                    HasReceived.Set();
                }
            }

            public void InitializeArgumentInputDispatching(ArgumentInputDispatcher dispatcher)
            {
                _dispatcher = dispatcher;
                _dispatcher.ArgumentInputReceived += (sender, e) => ProcessArguments(true, e.Arguments.ToArray());
                _dispatcher.Open();
            }

            public int Run()
            {
                IsRunning.Set();
                // Bounded, so that a second instance that wrongly runs ends the test instead of hanging it.
                _shutdown.Wait(TimeSpan.FromSeconds(20));
                _dispatcher.Close();
                return 3;
            }

            public void Shutdown()
            {
                _shutdown.Set();
            }
        }
    }
}
