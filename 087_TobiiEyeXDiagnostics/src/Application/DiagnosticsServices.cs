/*
 * Connects to the eye-tracking engine as a diagnostics client and passes what it reports on to the
 * UI. The constructor sets up a Context in diagnostics mode and routes its notifications. State
 * changes update the display size and screen bounds of a mutable space changer. Diagnostics data
 * becomes WorldModelUpdated and Query events. Each time the connection is made, it registers a
 * state observer and reads the current state once, so the geometry is filled without waiting for a
 * change. Snapshot and point-cache image requests share one command helper, and disposal shuts
 * down the context before the environment.
 */
using System;
using System.Threading.Tasks;
using Tobii.EyeX.Client;
using Tobii.EyeX.Common;
using Tobii.Tech.NETCommon.Mathematics;
using Tobii.EyeX.Common.PropertyBag;
using Tobii.EyeX.Diagnostics.Framework;
using Tobii.EyeX.Framework;
using Tobii.EyeX.Server.Common;
using Tobii.Interaction.Client;
using Tobii.Interaction.Framework;
using Tobii.EyeX.Common.Extensions;
using Tobii.Tech.NETCommon.ClrExtensions;
using Size = Tobii.Tech.NETCommon.Mathematics.Size;
using DisposableBase = Tobii.Tech.NETCommon.ClrExtensions.DisposableBase;

namespace Tobii.EyeX.Diagnostics.Application
{
    public class DiagnosticsServices : DisposableBase, IDiagnosticsServices
    {
        /// <summary>
        /// Space changer whose geometry comes straight from public fields; both stay Empty until
        /// UpdateSpaceChangerGeometry writes values taken from engine state.
        /// </summary>
        public class ModifyableSpaceChanger : SpaceChangerBase
        {
            public Size DisplaySize = Size.Empty;
            public Rectangle ScreenBounds = Rectangle.Empty;

            protected override Size GetDisplaySize()
            {
                return DisplaySize;
            }

            protected override Rectangle GetScreenBounds()
            {
                return ScreenBounds;
            }
        }

        private readonly Client.Environment _system;
        private readonly Context _context;
        private readonly ModifyableSpaceChanger _spaceChanger;

        public DiagnosticsServices()
        {
            // Created before the context and disposed after it in DisposeManagedResources.
            _system = Client.Environment.Initialize(LogTarget.File);

            _context = new Context(false) {Name = "DiagnosticsContext"};
            _spaceChanger = new ModifyableSpaceChanger();

            var parameters = new PropertyBagBuilder();
            // The diagnostics client mode is set on the context before EnableConnection is called
            // at the end of the constructor.
            parameters.Add("ClientMode", ClientMode.Diagnostics);
            _context.SetParams(parameters.Build());

            // Register notification handler.
            _context.RegisterNotificationHandler(notification =>
                {
                    switch (notification.NotificationType)
                    {
                        case NotificationType.StateChanged:
                        {
                            // The cast expects StateChanged data to be a StateBag; any other type
                            // throws InvalidCastException inside the handler.
                            var stateBag = (StateBag) notification.Data;
                            UpdateSpaceChangerGeometry(stateBag);
                            break;
                        }
                        case NotificationType.DiagnosticsData:
                        {
                            var data = DiagnosticsData2.Create(notification.Data);
                            HandleDiagnosticsData(data);
                            break;
                        }
                        default:
                            break;
                    }
                }
            );

            // Attached before EnableConnection, so the first transition to Connected is observed,
            // and every reconnection repeats the registration and the initial read.
            _context.ConnectionStateChanged += (sender, args) =>
                {
                    if (args.State == ConnectionState.Connected)
                    {
                        // Runs on a thread-pool task, so UpdateSpaceChangerGeometry can run here
                        // and in the notification handler on different threads.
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
        /// Each value is replaced only when its key is present in the bag, so a state update
        /// carrying just one of the two keys keeps the other value from before.
        /// </summary>
        private void UpdateSpaceChangerGeometry(StateBag state)
        {
            Tobii.Interaction.Client.Size2 size;
            if (state.TryGetStateValue(out size, "eyeTracking.displaySize"))
            {
                _spaceChanger.DisplaySize = new Size(size.Width, size.Height);
            }

            Tobii.Interaction.Client.Rect bounds;
            if (state.TryGetStateValue(out bounds, "eyeTracking.screenBounds"))
            {
                _spaceChanger.ScreenBounds = new Rectangle(bounds.X,bounds.Y, bounds.Width, bounds.Height);
            }
        }

        public bool IsConnected
        {
            get
            {
                return _context.ConnectionState == ConnectionState.Connected;
            }
        }

        public ISpaceChanger SpaceChanger
        {
            get
            {
                return _spaceChanger;
            }
        }

        public event EventHandler WorldModelUpdated;
        public event EventHandler<QueryInfoEventArgs> Query;

        /// <summary>
        /// The requested bounds go to the engine as the command content.
        /// </summary>
        public async Task<ISnapshot> GetSnapshot(Rectangle bounds)
        {
            return await ExecuteActionSnapshot(DiagnosticsDataType.Snapshot, bounds);
        }

        public async Task<PointCacheImageData> GetPointCacheImageData()
        {
            // Point-cache requests carry no content; null is passed as the payload.
            return await ExecuteActionPointCacheImage(DiagnosticsDataType.PointCacheImage);
        }

        protected override void DisposeManagedResources()
        {
            // The context is shut down and disposed first, then the environment that was
            // initialized first in the constructor, which reverses the order of creation.
            _context.Shutdown(1000, false);
            _context.Dispose();

            _system.Dispose();

            base.DisposeManagedResources();
        }

        #region Private methods

        /// <summary>
        /// Only world-model updates and query info are acted on; every other data type is ignored.
        /// </summary>
        private void HandleDiagnosticsData(DiagnosticsData2 data)
        {
            switch (data.DataType)
            {
                case DiagnosticsDataType.WorldModelUpdated:
                    RaiseWorldModelUpdatedEvent();
                    break;
                case DiagnosticsDataType.QueryInfo:
                    HandleQueryData(data);
                    break;
                default:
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
            WorldModelUpdated.Raise(this, EventArgs.Empty);
        }

        private void RaiseQueryEvent(QueryInfo queryInfo)
        {
            // Only Query and QueryType are copied from the decoded QueryInfo into the event
            // arguments.
            Query.Raise(this, new QueryInfoEventArgs {Query = queryInfo.Query, QueryType = queryInfo.QueryType});
        }

        /// <summary>
        /// Builds a Diagnostics command whose data is an interaction object holding the request
        /// type and content, awaits it, and decodes the result as DiagnosticsData2. The using
        /// blocks dispose the result, the interaction object and the command when the method exits.
        /// </summary>
        private async Task<DiagnosticsData2> ExecuteAction(DiagnosticsDataType dataType, object content)
        {
            using (var command = _context.CreateCommand(CommandType.Diagnostics))
            using (var interactionObject = _context.CreateInteractionObject(DiagnosticsData2.Create(dataType, content)))
            {
                command.Data = interactionObject;

                using (var result = await command.ExecuteAsync())
                {
                    return DiagnosticsData2.Create(result);
                }
            }
        }

        private async Task<ISnapshot> ExecuteActionSnapshot(DiagnosticsDataType dataType, object content)
        {
            var resultData = await ExecuteAction(dataType, content);
            return resultData.GetContentAsSnapshot();
        }

        private async Task<PointCacheImageData> ExecuteActionPointCacheImage(DiagnosticsDataType dataType)
        {
            var resultData = await ExecuteAction(dataType, null);
            return resultData.GetContentAsPointCacheImageData();
        }

        #endregion Private methods
    }
}
