/*
 * Flattens statistics arguments so that WPF geometry values become plain numbers. Rect, Point and
 * Size are each replaced by their double components in a fixed order. Every other argument, null
 * included, passes through unchanged at its position.
 */
using System.Collections.Generic;
using System.Windows;

namespace Tobii.Experience.Logging.Statistics
{
    public static class StatisticsUtils
    {
        /// <summary>
        /// An empty array gives an empty result; a null array throws when the foreach starts.
        /// </summary>
        public static object[] CreateArgumentArrayFrom(object[] arguments)
        {
            return ExpandKnownTypes(arguments).ToArray();
        }

        private static List<object> ExpandKnownTypes(IEnumerable<object> arguments)
        {
            var newArgumentList = new List<object>();

            foreach (var argument in arguments)
            {
                // Example: Rect(10, 20, 300, 400) becomes 10, 20, 300, 400, which is X, Y, Width,
                // Height; Point(5, 6) becomes 5, 6.
                if (argument is Rect rectArgument)
                {
                    AddRect(newArgumentList, rectArgument);
                }
                else if (argument is Point pointArgument)
                {
                    AddPoint(newArgumentList, pointArgument);
                }
                else if (argument is Size sizeArgument)
                {
                    AddSize(newArgumentList, sizeArgument);
                }
                else
                {
                    newArgumentList.Add(argument);
                }
            }

            return newArgumentList;
        }

        private static void AddRect(List<object> newArgumentList, Rect rectArgument)
        {
            AddPoint(newArgumentList, rectArgument.Location);
            AddSize(newArgumentList, rectArgument.Size);
        }

        private static void AddPoint(List<object> newArgumentList, Point pointArgument)
        {
            newArgumentList.Add(pointArgument.X);
            newArgumentList.Add(pointArgument.Y);
        }

        private static void AddSize(List<object> newArgumentList, Size sizeArgument)
        {
            newArgumentList.Add(sizeArgument.Width);
            newArgumentList.Add(sizeArgument.Height);
        }
    }
}
