using System;
using System.Threading;
using System.Threading.Tasks;
using System.Windows.Threading;
using Tobii.EyeX.Interaction.Foundation.Settings;
using Tobii.EyeX.Interaction.Settings.Framework;
using Xunit;

// The EyeX engine stand-in is one store for the whole process.
[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace Tobii.EyeX.Interaction.Core.Tests
{
    internal static class TestSupport
    {
        private sealed class Providers : ISettingsProvidersFactory
        {
            private readonly ISettingsProvider[] _providers;
            public Providers(params ISettingsProvider[] providers) { _providers = providers; }
            public ISettingsProvider[] CreatePrioritizedProviders() => _providers;
        }

        /// <summary>
        /// The interaction settings tree over one in-memory store.
        /// </summary>
        public static UserSettings CreateUserSettings(InMemorySettingsProvider store)
        {
            return new UserSettings(new Providers(store));
        }

        /// <summary>
        /// A dispatcher pumping on a background thread of its own, one for the whole test process: Mono runs
        /// one dispatcher frame at a time, so a second Dispatcher.Run would fail on its thread.
        /// </summary>
        public static Dispatcher StartDispatcher() => Shared.Value;

        private static readonly Lazy<Dispatcher> Shared = new Lazy<Dispatcher>(() =>
        {
            Dispatcher dispatcher = null;
            using (var ready = new ManualResetEventSlim())
            {
                var thread = new Thread(() =>
                {
                    dispatcher = Dispatcher.CurrentDispatcher;
                    ready.Set();
                    Dispatcher.Run();
                }) { IsBackground = true, Name = "Test dispatcher" };
                thread.Start();
                ready.Wait();
            }

            return dispatcher;
        });

        /// <summary>
        /// Waits (up to 10 s) until the condition holds; false if it never did.
        /// </summary>
        public static bool WaitUntil(Func<bool> condition)
        {
            var deadline = DateTime.UtcNow.AddSeconds(10);
            while (!condition())
            {
                if (DateTime.UtcNow > deadline)
                {
                    return false;
                }

                Thread.Sleep(10);
            }

            return true;
        }
    }
}
