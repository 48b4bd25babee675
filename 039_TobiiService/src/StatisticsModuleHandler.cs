/*
 * Buffers statistics records until the wrapped handler is initialized, then forwards them
 * directly. Records that arrive before initialization are queued in arrival order. On system
 * start, if the handler is not yet initialized, it is initialized and the queue is replayed and
 * emptied. Termination disposes the wrapped handler.
 */
using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using Tobii.Experience.Logging.Abstractions.Statistics;
using Tobii.Service.Session;
using Tobii.Service.Util;

namespace Tobii.Service
{
    class StatisticsModuleHandler : ModuleHandlerBase, IRecordStatistics
    {
        private readonly IStatisticsHandler _statisticsHandler;
        /// <summary>
        /// Pending key and argument pairs, kept in arrival order for replay once the handler is
        /// initialized.
        /// </summary>
        private readonly List<Tuple<string,object[]>> _records;

        public StatisticsModuleHandler(IStatisticsHandler statisticsHandler)
        {
            _statisticsHandler = statisticsHandler;
            _records = new List<Tuple<string, object[]>>();
        }

        protected override void OnSystemStart(StartCondition startCondition)
        {
            if (!_statisticsHandler.Initialized)
            {
                Init();
            }
        }
        protected override Task OnTermination()
        {
            _statisticsHandler.Dispose();
            return Task.CompletedTask;
        }

        public void Record(string key, params object[] arguments)
        {
            // After initialization, records go straight to the handler, and the buffer is
            // bypassed.
            if (_statisticsHandler.Initialized)
            {
                _statisticsHandler.Record(key, arguments);                
            }
            else
            {
                _records.Add(new Tuple<string, object[]>(key, arguments));
            }
        }

        private void Init()
        {
            _statisticsHandler.Init();
            if (_records.Count > 0)
            {
                // Replay happens after the handler's Init call, so buffered records reach an
                // initialized handler in their original order.
                foreach (var record in _records)
                {
                    _statisticsHandler.Record(record.Item1, record.Item2);
                }
                // Clearing after replay keeps the buffer from holding records that were already
                // sent.
                _records.Clear();
            }
        }
    }
}
