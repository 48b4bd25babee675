using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using Tobii.EyeX.Common;
using Tobii.EyeX.Common.Windows;
using Tobii.EyeX.Foundation;
using Tobii.EyeX.Framework;
using Tobii.EyeX.Framework.States;
using Tobii.EyeX.Mediation;
using Tobii.EyeX.Server.Common;
using Tobii.Tech.NETCommon.Mathematics;
using Tobii.Tech.NETCommon.Timing;
using Xunit;

namespace Tobii.EyeX.World.Tests
{
    /// <summary>
    /// The engine's agent chain as the engine joins it: world manager, global interactor cache,
    /// mediator over the window cache, and the client agents behind it.
    /// </summary>
    public class WorldManagerTests
    {
        private const uint LeftWindow = 0x100;
        private const uint RightWindow = 0x200;

        private class NoInstrumentation : IInstrumentation
        {
            public void Decrement(CounterEnum counter) { }
            public void Increment(CounterEnum counter, int n = 1) { }
            public void RawValue(CounterEnum counter, int n) { }
        }

        /// <summary>
        /// Stands where the client agent broker is: takes the queries meant for the clients.
        /// </summary>
        private class ClientAgents : IInteractionAgent
        {
            public readonly List<IQuery> Queries = new List<IQuery>();
            public event EventHandler<InteractorsUpdatedEventArgs> InteractorsUpdated;
            public void HandleQuery(IQuery query) => Queries.Add(query);
            public void HandleEvent(IInteractionEvent @event) { }
            public void Update(ISnapshot snapshot) => InteractorsUpdated?.Invoke(this, new InteractorsUpdatedEventArgs(snapshot));
        }

        /// <summary>
        /// Finds processes the way the Win32 process locator does (which needs user32 to be
        /// created): the windows the window cache sees in the area, grouped by owning process.
        /// </summary>
        private class CachedWindowProcesses : IProcessLocator, ICachedWindowsLocator
        {
            private readonly IWindowManager _windowManager;
            private readonly IDictionary<ulong, uint> _processIds;

            public CachedWindowProcesses(IWindowManager windowManager, IDictionary<ulong, uint> processIds)
            {
                _windowManager = windowManager;
                _processIds = processIds;
            }

            public IDictionary<string, List<ulong>> FindProcesses(double x, double y, double width, double height) =>
                _windowManager.GetHwndsWithinRectangle(new Rectangle(x, y, width, height))
                    .GroupBy(hwnd => _processIds[hwnd].ToString())
                    .ToDictionary(windows => windows.Key, windows => windows.ToList());

            public IEnumerable<WindowInfoMgd2> CachedWindows => _windowManager.GetWindowInfosWithinRectangle(new Rectangle(0, 0, 1920, 1080), out _);
        }

        [Fact]
        public async Task A_query_reaches_the_process_that_owns_the_window_under_it()
        {
            var stateManager = new StateManager(new NoInstrumentation());
            var store = new SimpleInMemoryStateStore(stateManager, false);
            store.AddPath("eyeTracking");
            stateManager.AddProvider(store);
            stateManager.AddObserver(store);
            // 4 pixels to the millimetre.
            await stateManager.SetState(StateBag.CreateForValue("eyeTracking.screenBounds", new Rectangle(0, 0, 1920, 1080)));
            await stateManager.SetState(StateBag.CreateForValue("eyeTracking.displaySize", new Size(480, 270)));

            // Two processes, each with a window over one half of the screen.
            var bounds = new Dictionary<uint, Rectangle>
            {
                { LeftWindow, new Rectangle(0, 0, 960, 1080) },
                { RightWindow, new Rectangle(960, 0, 960, 1080) }
            };
            var windowManager = Win32CachedWindowManager.CreateForSystemTests(stateManager, null,
                (x, y) => IntPtr.Zero,
                hwnd => new WindowInfoMgd2Extended { winRect = bounds[(uint)hwnd] },
                hwnd => "Window",
                hwnd => bounds[(uint)hwnd],
                () => bounds.Keys.ToArray(),
                null,
                null);

            var timestamper = new Timestamper();
            var spaceChanger = await Task.Run(() => new SpaceChanger(stateManager));
            var processLocator = new CachedWindowProcesses(windowManager, new Dictionary<ulong, uint> { { LeftWindow, 11 }, { RightWindow, 22 } });
            var clients = new ClientAgents();
            GlobalInteractorCache globalInteractorCache = null;
            Mediator mediator = null;
            Func<Type, IInteractionAgent> resolve = type =>
                type == typeof(GlobalInteractorCache) ? globalInteractorCache :
                type == typeof(Mediator) ? (IInteractionAgent)mediator :
                clients;
            mediator = new Mediator(resolve, new[] { processLocator }, windowManager, stateManager, processLocator, spaceChanger);
            globalInteractorCache = new GlobalInteractorCache(resolve, timestamper);
            var worldManager = new WorldManager(resolve, timestamper, stateManager, new NoInstrumentation(), 0);

            // Queries are in millimetres from the display centre, y upwards: around pixel (200, 300),
            // then around pixel (1700, 300).
            worldManager.HandleQuery(Query.Create(new Rectangle(-195, 55, 10, 10)));
            worldManager.HandleQuery(Query.Create(new Rectangle(180, 55, 10, 10)));

            Assert.Equal(2, clients.Queries.Count);
            Assert.Equal("11", clients.Queries[0].ProcessId);
            Assert.Equal(new[] { LeftWindow.ToString() }, clients.Queries[0].WindowIds);
            Assert.Equal("22", clients.Queries[1].ProcessId);
            Assert.Equal(new[] { RightWindow.ToString() }, clients.Queries[1].WindowIds);
        }

        [Fact]
        public void A_deleted_global_interactor_is_sent_once_and_not_again_with_later_queries()
        {
            var clients = new ClientAgents();
            var globalInteractorCache = new GlobalInteractorCache(type => clients, new Timestamper());
            var pushed = new BlockingCollection<ISnapshot>();
            globalInteractorCache.InteractorsUpdated += (sender, args) => pushed.Add(args.Snapshot);
            const string GlobalWindow = "GlobalInteractorWindowId";

            // A client's global interactors, then the deletion of one of them.
            clients.Update(Snapshot.Create(0, Bounds.Empty, new[]
            {
                Interactor.Create("kept", string.Empty, GlobalWindow),
                Interactor.Create("closed", string.Empty, GlobalWindow)
            }, new[] { GlobalWindow }));
            Assert.True(pushed.TryTake(out _, 5000));
            clients.Update(Snapshot.Create(0, Bounds.Empty, new[] { Interactor.Create("closed", string.Empty, GlobalWindow, isDeleted: true) }, new[] { GlobalWindow }));
            Assert.True(pushed.TryTake(out var deletion, 5000));
            Assert.Equal(new[] { "kept", "closed" }, deletion.Interactors.Select(interactor => interactor.Id));

            globalInteractorCache.HandleQuery(Query.Create(new Rectangle(-195, 55, 10, 10)));

            Assert.True(pushed.TryTake(out var afterQuery, 5000));
            Assert.Equal(new[] { "kept" }, afterQuery.Interactors.Select(interactor => interactor.Id));
        }
    }
}
