using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Threading;
using System.Windows.Threading;
using Microsoft.Extensions.DependencyInjection;
using Microsoft.Extensions.DependencyInjection.Extensions;
using Tobii.EyeX.Brokering.Communication;
using Tobii.EyeX.Common;
using Tobii.EyeX.Common.Ioc;
using Tobii.EyeX.Common.PropertyBag;
using Tobii.EyeX.Common.Threading;
using Tobii.EyeX.Common.Windows;
using Tobii.EyeX.ConfigLauncher;
using Tobii.EyeX.Components.Moonshot;
using Tobii.EyeX.Core.Nodes;
using Tobii.EyeX.EyeTracking.StateComponents;
using Tobii.EyeX.Framework.States;
using Tobii.EyeX.Mediation;
using Tobii.JalmeTro.Engine;
using Tobii.Tech.NETCommon.Registry;
using Tobii.Tech.NETCommon.Mathematics;
using Xunit;

namespace Tobii.EyeX.Engine.Tests
{
    /// <summary>
    /// The started engine keeps its window cache current: the engine as Program.OnStartup composes it, the desktop's
    /// windows given through the window manager's system-test lookups instead of user32.
    /// </summary>
    [Collection("Composition")]
    public class WindowCacheTests : IDisposable
    {
        private class NoGraph : INodeGraph
        {
            public void UpdateInteractorRelatedWantsData(bool wantsData) { }
            public void Start(bool enableDiagnostics) { }
        }

        private class NoProcesses : IProcessLocator, ICachedWindowsLocator
        {
            public IDictionary<string, List<ulong>> FindProcesses(double x, double y, double width, double height) => new Dictionary<string, List<ulong>>();
            public IEnumerable<WindowInfoMgd2> CachedWindows => new WindowInfoMgd2[0];
        }

        private class UiDispatcherProvider : IUiDispatcherProvider
        {
            public Dispatcher UiDispatcher { get; } = Dispatcher.CurrentDispatcher;
        }

        private readonly string _folder = Path.Combine(Path.GetTempPath(), "068-tests-" + Guid.NewGuid().ToString("N"));
        private EngineComposer _composer;
        // The desktop's windows, topmost first; the cache's timer reads it on its own thread.
        private volatile uint[] _windows = { 0x200, 0x100 };

        public WindowCacheTests()
        {
            Directory.CreateDirectory(_folder);
            Environment.SetEnvironmentVariable("XDG_CONFIG_HOME", _folder);
            Environment.SetEnvironmentVariable("TETCONFIG_DIR", _folder);
        }

        public void Dispose()
        {
            Composition.UnInitialize();
            _composer?.Dispose();
            Directory.Delete(_folder, true);
        }

        private static Rectangle BoundsOf(uint hwnd) =>
            hwnd == 0x100 ? new Rectangle(0, 0, 900, 800) : hwnd == 0x200 ? new Rectangle(1000, 0, 800, 800) : new Rectangle(200, 200, 400, 400);

        // The windows under a point, asked of the engine's window manager as its process locator asks it.
        private static ulong[] WindowsAt(double x, double y) =>
            Composition.ResolveInstance<IWindowManager>().GetHwndsWithinRectangle(new Rectangle(x, y, 1, 1)).ToArray();

        private static ulong[] WhenChanged(double x, double y, ulong[] before)
        {
            var time = Stopwatch.StartNew();
            while (WindowsAt(x, y).SequenceEqual(before) && time.Elapsed < TimeSpan.FromSeconds(5))
            {
                Thread.Sleep(50);
            }
            return WindowsAt(x, y);
        }

        [Fact]
        public void A_window_opened_after_the_first_query_is_found_and_a_closed_one_is_gone()
        {
            Composition.Initialize(services =>
            {
                _composer = new EngineComposer(new PropertyBagBuilder { { "JalmeTro_EmulateEyeTrackerUsingMouse", "false" } }.Build(),
                    new CurrentEngineFilePaths());
                _composer.ConfigureCatalog(services);
                // What Program adds to the catalog.
                services.AddSingleton<IUiDispatcherProvider>(new UiDispatcherProvider());
                services.AddSingleton<IRegistryMonitorFactory, RegistryMonitorFactory>();
                services.AddSingleton<ISystemInformationFactory, SystemInformationFactory>();
                services.AddSingleton<IConfigApplicationLauncher, ConfigApplicationLauncher>();
                // Not on Mono: user32 (the window lookups, the process locator), WMI (both machine info components), the gaze graph's
                // visualizer window (WPF), message-mode pipes (no client connects here).
                services.RemoveAll<IClientConnector>();
                services.Replace(ServiceDescriptor.Singleton<INodeGraph>(new NoGraph()));
                services.Replace(ServiceDescriptor.Singleton<IWindowManager>(s => Win32CachedWindowManager.CreateForSystemTests(
                    s.GetRequiredService<IStateManager>(), null, (x, y) => IntPtr.Zero,
                    hwnd => new WindowInfoMgd2Extended { winRect = BoundsOf((uint)hwnd) }, hwnd => "Window",
                    hwnd => BoundsOf((uint)hwnd), () => _windows, null, null)));
                services.Replace(ServiceDescriptor.Singleton<IProcessLocator>(new NoProcesses()));
                services.Replace(ServiceDescriptor.Singleton<ICachedWindowsLocator>(new NoProcesses()));
                services.Remove(services.Single(s => s.ImplementationType == typeof(GenericMachineInfoStateComponent)));
                services.Remove(services.Single(s => s.ImplementationType == typeof(MoonshotMachineInfoStateComponent)));
            });
            _composer.CreateEngine();

            Assert.Equal(new ulong[] { 0x100 }, WindowsAt(300, 300));

            // A window opens over the bottom one, then closes again.
            _windows = new uint[] { 0x300, 0x200, 0x100 };
            Assert.Equal(new ulong[] { 0x300 }, WhenChanged(300, 300, new ulong[] { 0x100 }));
            _windows = new uint[] { 0x200, 0x100 };
            Assert.Equal(new ulong[] { 0x100 }, WhenChanged(300, 300, new ulong[] { 0x300 }));
        }
    }
}
