/*
 * Serves diagnostics tools connected as clients. DispatchCommand answers two command types itself:
 * it reads a state bag by path, and it serves diagnostics requests for a world snapshot or the
 * point cache image. Every other command is passed to the base Client. The class also pushes
 * Diagnostics notifications when the world updates or a query is observed;
 * DiagnosticsClientManager triggers these and assigns the two info providers.
 */
using System;
using System.Threading.Tasks;
using Tobii.EyeX.Brokering.Communication;
using Tobii.EyeX.Brokering.Serializers;
using Tobii.Tech.NETCommon.Mathematics;
using Tobii.EyeX.Common.PropertyBag;
using Tobii.Tech.NETCommon.Timing;
using Tobii.EyeX.Diagnostics.Framework;
using Tobii.EyeX.Foundation;
using Tobii.EyeX.Framework;
using Tobii.EyeX.Framework.States;
using Tobii.Experience.Logging.Abstractions;
using Tobii.Interaction.Framework;

namespace Tobii.EyeX.Brokering.Diagnostics
{
    public class DiagnosticsClient : Client
    {
        public DiagnosticsClient(IClientConnection connection, IMessageSerializer serializer, ICommandManager commandManager, IStateManager stateManager, ITimestamper timestamper)
                : base(connection, serializer, commandManager, stateManager, timestamper)
        {
        }

        /// <summary>
        /// Both providers are used without a null check, so they must be assigned before snapshot
        /// or point cache requests arrive.
        /// </summary>
        public IWorldInfoProvider WorldInfoProvider { get; internal set; }
        public IShotgunInfoProvider ShotgunInfoProvider { get; internal set; }

        public void NotifyWorldUpdated()
        {
            var diagnosticsData = DiagnosticsData2.Create(DiagnosticsDataType.WorldUpdate, null);
            SendDiagnosticsNotification(diagnosticsData);
        }

        protected override async Task<AsyncData> DispatchCommand(Command command)
        {
            DiagnosticsData2 diagnosticsData = null;

            var data = command.Data;

            switch (command.CommandType)
            {
                case CommandType.GetInteractionObject:
                    return await GetState(data);

                case CommandType.Diagnostics:
                    // A request of an unhandled type yields null data, yet the reply below still
                    // carries ResultCode.Ok.
                    diagnosticsData = await HandleDiagnosticsRequest(command);
                    break;

                default:
                    return await base.DispatchCommand(command);
            }

            return AsyncData.Create(diagnosticsData, ResultCode.Ok);

        }

        private async Task<AsyncData> GetState(IPropertyBag commandData)
        {
            // The command's "StatePath" value is parsed into a PropertyPath.
            var path = new PropertyPath(commandData.GetValue<string>("StatePath"));
            var stateBag = await StateManager.GetState(path).ConfigureAwait(false);

            // A missing state gives NotAvailable with no data. A found state is converted to a
            // property bag and tagged as a StateBag interaction object.
            return
                stateBag == null
                    ? AsyncData.Create(null, ResultCode.NotAvailable)
                    : AsyncData.Create(stateBag.ConvertToPropertyBag(), InteractionObjectType.StateBag, ResultCode.Ok);
        }

        private void SendDiagnosticsNotification(DiagnosticsData2 data)
        {
            SendNotification(NotificationType.Diagnostics, data);
        }

        private async Task<DiagnosticsData2> HandleDiagnosticsRequest(Command command)
        {
            var dataRequest = DiagnosticsData2.Create(command.Data);

            switch (dataRequest.DataType)
            {
                case DiagnosticsDataType.WorldSnapshot:
                    return await GetSnapshot(dataRequest);
                case DiagnosticsDataType.PointCache:
                    return await GetPointCache();
            }

            // Any data type other than WorldSnapshot and PointCache ends here with null.
            return null;
        }

        private async Task<DiagnosticsData2> GetPointCache()
        {
            var rawData = await ShotgunInfoProvider.GetPointCacheImage();

            return DiagnosticsData2.Create(DiagnosticsDataType.PointCache, rawData);
        }

        private async Task<DiagnosticsData2> GetSnapshot(DiagnosticsData2 data)
        {
            // The request's content bag describes the region to capture and is converted into a
            // rectangle.
            var rectangle = data.GetContentAsBag().ToRectangle();

            var snapshot = await WorldInfoProvider.GetSnapshot(rectangle);

            return DiagnosticsData2.Create(DiagnosticsDataType.WorldSnapshot, snapshot);
        }

        public void NotifyQuery(IQuery query, QueryType queryType)
        {
            // If query is not a Query, query2 is null, and that null is what QueryInfo.Create
            // receives.
            var query2 = query as Query;

            var info = QueryInfo.Create(query2, queryType);

            var diagnosticsData = DiagnosticsData2.Create(DiagnosticsDataType.Query, info);
            SendDiagnosticsNotification(diagnosticsData);
        }
    }
}
