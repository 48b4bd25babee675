using System;
using System.Collections.Generic;
using System.Windows;
using Tobii.Statistics.Client.Common;

namespace Tobii.EyeX.Common.Statistics
{
    [CLSCompliant(false)]
    public static class StatisticRecorder
    {
        /// <summary>
        /// Must be assigned before the first Record call; while it is null, Record throws.
        /// </summary>
        public static IStatistics Statistics;

        public static void Record(string key, params object[] arguments)
        {
            var expandedArguments = ExpandKnownTypes(arguments);

            // Every entry is recorded at Level.Low, and its time is taken from the manager's
            // elapsed counter when the entry is built.
            Statistics.Record(new Tobii.Statistics.Client.Common.Entry
            {
                ID = key,
                Level = Level.Low,
                Arguments = expandedArguments.ToArray(),
                Time = Statistics.Manager.Elapsed()
            });
        }

        /// <summary>
        /// Expands a type if it is a known type (Rect, Point, Size), e.g. Rect (x, y, width, height)
        /// </summary>
        private static List<object> ExpandKnownTypes(IEnumerable<object> arguments)
        {
            var newArgumentList = new List<object>();

            foreach (var argument in arguments)
            {
                // Rect, Point and Size are structs, so boxed values match here. Any other type,
                // null included, passes through unchanged.
                if (argument is Rect)
                {
                    // A Rect becomes four numbers, for example Rect(10, 20, 300, 40) becomes 10,
                    // 20, 300, 40.
                    AddRect(newArgumentList, (Rect)argument);
                }
                else if (argument is Point)
                {
                    AddPoint(newArgumentList, (Point)argument);
                }
                else if (argument is Size)
                {
                    AddSize(newArgumentList, (Size)argument);
                }
                else
                {
                    newArgumentList.Add(argument);
                }
            }

            return newArgumentList;
        }

        /// <summary>
        /// Adds a WPF rect type argument to the argument array
        /// </summary>
        private static void AddRect(List<object> newArgumentList, Rect rectArgument)
        {
            // The order is fixed as X, Y, Width, Height; receivers read the numbers by position.
            AddPoint(newArgumentList, rectArgument.Location);
            AddSize(newArgumentList, rectArgument.Size);
        }

        /// <summary>
        /// Adds a WPF point type argument to the argument array
        /// </summary>
        private static void AddPoint(List<object> newArgumentList, Point pointArgument)
        {
            newArgumentList.Add(pointArgument.X);
            newArgumentList.Add(pointArgument.Y);
        }

        /// <summary>
        /// Adds a WPF size type argument to the argument array
        /// </summary>
        private static void AddSize(List<object> newArgumentList, Size sizeArgument)
        {
            newArgumentList.Add(sizeArgument.Width);
            newArgumentList.Add(sizeArgument.Height);
        }
    }
}
