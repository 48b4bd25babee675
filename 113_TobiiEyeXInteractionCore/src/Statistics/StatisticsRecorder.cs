/*
 * Records statistics events through a replaceable statistics engine, gated by a guard that is
 * asked on every call. Rect, Point and Size arguments are flattened into their numeric parts
 * before being passed on. Disposing the recorder disposes whatever engine is assigned at that
 * moment.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics.CodeAnalysis;
using System.Windows;
using Tobii.Common.Logging;
using Tobii.EyeX.Interaction.Core.Utils;
using Tobii.Statistics.Client.Common;
using Tobii.Statistics.Client.Common.Sessions;

namespace Tobii.EyeX.Interaction.Core.Statistics
{
    [CLSCompliant(false)]
    [SuppressMessage("Microsoft.Design", "CA1001:TypesThatOwnDisposableFieldsShouldBeDisposable")]
    public class StatisticsRecorder : DisposableBaseWithoutFinalizer, IStatisticsRecorder
    {
        private readonly IStatisticsGuard _statisticsGuard;

        /// <summary>
        /// Assigned from outside and replaced when StatisticsHelper rebuilds the engine; while it
        /// is null, events are dropped.
        /// </summary>
        public IStatistics Statistics { get; set; }

        public StatisticsRecorder(IStatisticsGuard statisticsGuard)
        {
            _statisticsGuard = statisticsGuard;
        }

        public void Record(string key, params object[] arguments)
        {
            // The guard is asked on every call, so a permission change stops recording at once,
            // even before a new engine exists.
            if (_statisticsGuard.CanRecordStatistics() && Statistics != null)
            {
                List<object> expandedArguments = ExpandKnownTypes(arguments);
                Statistics.Record(key, Level.TestingRelease, expandedArguments.ToArray());
            }
        }

        /// <summary>
        /// Example: ("click", Rect(10, 20, 30, 40)) becomes ("click", 10.0, 20.0, 30.0, 40.0), and
        /// the arguments keep their order.
        /// </summary>
        private List<object> ExpandKnownTypes(IEnumerable<object> arguments)
        {
            // This function expand all "Known types" into basic types that the statistics subsystem can handle
            var newArgumentList = new List<object>();
            foreach (var objectArgument in arguments)
            {
                // A matched known type adds its parts and moves on to the next argument, so each
                // input is added in exactly one form.
                if (objectArgument is Rect)
                {
                    AddRect(newArgumentList, (Rect) objectArgument);
                    continue;
                }

                if (objectArgument is Point)
                {
                    AddPoint(newArgumentList, (Point) objectArgument);
                    continue;
                }

                if (objectArgument is Size)
                {
                    AddSize(newArgumentList, (Size) objectArgument);
                    continue;
                }

                // Any other value, null included, is passed through unchanged.
                newArgumentList.Add(objectArgument);
            }
            return newArgumentList;
        }

        protected override void DisposeManagedResources()
        {
            // Errors from disposing the engine are logged and swallowed, so disposal of the
            // recorder still completes.
            try
            {
                this.Statistics?.Dispose();
            }
            catch (Exception e)
            {
                this.LogError("Exception when disposing container in DisposeManagedResources", e);
            }
        }

        /// <summary>
        /// Parts are added in the order X, Y, Width, Height.
        /// </summary>
        private void AddRect(List<object> newArgumentList, Rect rectArgument)
        {
            AddPoint(newArgumentList, rectArgument.Location);
            AddSize(newArgumentList, rectArgument.Size);
        }

        private void AddPoint(List<object> newArgumentList, Point pointArgument)
        {
            newArgumentList.Add(pointArgument.X);
            newArgumentList.Add(pointArgument.Y);
        }

        private void AddSize(List<object> newArgumentList, Size sizeArgument)
        {
            newArgumentList.Add(sizeArgument.Width);
            newArgumentList.Add(sizeArgument.Height);
        }
    }
}
