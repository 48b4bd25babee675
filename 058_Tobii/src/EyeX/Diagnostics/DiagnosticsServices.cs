/*
 * Connects a diagnostics-mode client context to the eye-tracking server and exposes what arrives
 * over it. Notifications either refresh the display geometry held by the nested space changer or
 * become WorldModelUpdated and Query events. On each connect, a background task subscribes to the
 * "eyeTracking" state and seeds that geometry once. GetSnapshot and GetPointCacheImageData send
 * action commands through ExecuteAction, which wraps a request and parses the reply. Dispose shuts
 * down the context before releasing the environment.
 */
using System;
using System.Threading.Tasks;
using Tobii.EyeX.Client;
using Tobii.EyeX.Common;
using Tobii.EyeX.Common.Extensions;
using Tobii.Tech.NETCommon.Mathematics;
using Tobii.EyeX.Common.PropertyBag;
using Tobii.EyeX.Diagnostics.Framework;
using Tobii.EyeX.Framework;
using Tobii.EyeX.Server.Common;

namespace Tobii.EyeX.Diagnostics
{
    public class DiagnosticsServices : DisposableBase, IDiagnosticsServices
    {
        private readonly Tobii.EyeX.Client.Environment _system;
        private readonly Client.Context _context;
        /// <summary>
        /// Starts with empty size and bounds, and is filled in from eyeTracking state bags once
        /// they arrive.
        /// </summary>
        private readonly ModifyableSpaceChanger _spaceChanger;
        public DiagnosticsServices()
        {
            _system = Client.Environment.Initialize(LogTarget.File);

            _context = new Client.Context(false) { Name = "DiagnosticsContext" };
            _spaceChanger = new ModifyableSpaceChanger();

            // Mode parameters and every handler below are in place before EnableConnection at the
            // end of the constructor.
            _context.SetParams(new PropertyBagBuilder()
                .Add("ClientMode", ClientMode.Diagnostics)
                .Build());

            // Only the snapshot-update and diagnostics notification types are handled; any other
            // type is ignored.
            _context.RegisterNotificationHandler((notification) =>
            {
                if (notification.NotificationType == NotificationType.GlobalInteractorSnapshotUpdated)
                {
                    // The data is cast through object to reach StateBag.
                    var state = (StateBag)(object)notification.Data;
                    UpdateSpaceChangerGeometry(state);
                }
                else if (notification.NotificationType == NotificationType.Diagnostics)
                {
                    var diagnostics = DiagnosticsData2.Create(notification.Data);
                    HandleDiagnosticsData(diagnostics);
                }
            });

            _context.ConnectionStateChanged += (sender, args) =>
            {
                if (args.State == ConnectionState.Connected)
                {
                    // Runs off the event thread so the handler returns without awaiting
                    // GetStateAsync; the observer is registered first, then the current state is
                    // read once.
                    Task.Run(async () =>
                    {
                        _context.RegisterStateObserver("eyeTracking");
                        var state = await _context.GetStateAsync("eyeTracking");
                        UpdateSpaceChangerGeometry(state);
                    });
                }
            };

            _context.EnableConnection();
        }

        /// <summary>
        /// Each value is copied only if the bag holds it, so a bag missing a key keeps the previous
        /// size or bounds.
        /// </summary>
        private void UpdateSpaceChangerGeometry(StateBag state)
        {
            {
                Size2 size;
                if (state.TryGetStateValue(out size, StatePaths.EyeTrackingDisplaySize))
                {
                    _spaceChanger.DisplaySize = new Common.Mathematics.Size(size.Width, size.Height);
                }
            }
            {
                Rect rect;
                if (state.TryGetStateValue(out rect, StatePaths.EyeTrackingScreenBounds))
                {
                    _spaceChanger.ScreenBounds = new Rectangle(rect.X, rect.Y, rect.Width, rect.Height);
                }
            }
        }

        public bool IsConnected
        {
            get { return _context.ConnectionState == ConnectionState.Connected; }
        }

        public ISpaceChanger SpaceChanger
        {
            get { return _spaceChanger; }
        }

        public event EventHandler WorldModelUpdated;
        public event EventHandler<QueryInfoEventArgs> Query;

        /// <summary>
        /// The bounds go out as the action's content, and the reply's content is read back as a
        /// snapshot.
        /// </summary>
        public async Task<ISnapshot> GetSnapshot(Rectangle bounds)
        {
            return await ExecuteActionSnapshot(DiagnosticsDataType.GetSnapshot, bounds);
        }

        public async Task<PointCacheImageData> GetPointCacheImageData()
        {
            return await ExecuteActionPointCacheImage(DiagnosticsDataType.GetPointCache);
        }

        protected override void DisposeManagedResources()
        {
            // The context is shut down and disposed before the environment it was created under.
            _context.Shutdown(1000, false);
            _context.Dispose();
            _system.Dispose();
            base.DisposeManagedResources();
        }

        /// <summary>
        /// Data types other than WorldUpdated and Query are ignored.
        /// </summary>
        private void HandleDiagnosticsData(DiagnosticsData2 data)
        {
            switch (data.DataType)
            {
                case DiagnosticsDataType.WorldUpdated:
                    RaiseWorldModelUpdatedEvent();
                    break;

                case DiagnosticsDataType.Query:
                    HandleQueryData(data);
                    break;
            }
        }

        private void HandleQueryData(DiagnosticsData2 data)
        {
            var queryInfo = data.GetContentAsQueryInfo();
            RaiseQueryEvent(queryInfo);
        }

        private void RaiseWorldModelUpdatedEvent()
        {
            // Raised with null event args.
            WorldModelUpdated.Raise(this, null);
        }

        private void RaiseQueryEvent(QueryInfo queryInfo)
        {
            Query.Raise(this, new QueryInfoEventArgs()
            {
                Query = queryInfo.Query,
                QueryType = queryInfo.QueryType,
            });
        }

        /// <summary>
        /// Wraps the data type and content in an interaction object attached to an Action command,
        /// awaits execution and parses the reply. The parse happens inside the using blocks, so the
        /// result is read before the command, request object and result are disposed.
        /// </summary>
        private async Task<DiagnosticsData2> ExecuteAction(DiagnosticsDataType dataType, object content)
        {
            using (var cmd = _context.CreateCommand(CommandType.Action))
            {
                var data = DiagnosticsData2.Create(dataType, content);
                using (var in_data = _context.CreateInteractionObject(data))
                {
                    cmd.Data = in_data;

                    using (var result = await cmd.ExecuteAsync())
                    {
                        return DiagnosticsData2.Create(result);
                    }
                }
            }
        }

        private async Task<ISnapshot> ExecuteActionSnapshot(DiagnosticsDataType dataType, object content)
        {
            var data = await ExecuteAction(dataType, content);
            return data.GetContentAsSnapshot();
        }

        private async Task<PointCacheImageData> ExecuteActionPointCacheImage(DiagnosticsDataType dataType)
        {
            // This request has no content, so null is sent.
            var data = await ExecuteAction(dataType, null);
            return data.GetContentAsPointCacheImageData();
        }

        /// <summary>
        /// Holds the geometry in public writable fields that the base class reads through the two
        /// overrides.
        /// </summary>
        public class ModifyableSpaceChanger : SpaceChangerBase
        {
            public Size DisplaySize = Tobii.EyeX.Common.Mathematics.Size.Empty;
            public Rectangle ScreenBounds = Tobii.EyeX.Common.Mathematics.Rectangle.Empty;

            protected override Size GetDisplaySize()
            {
                return DisplaySize;
            }

            protected override Rectangle GetScreenBounds()
            {
                return ScreenBounds;
            }
        }
    }
}
