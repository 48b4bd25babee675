/*
 * Flattens WPF geometry values in a statistics argument list into plain numbers and leaves every
 * other argument as it is. CreateArgumentArrayFrom walks the arguments once through
 * ExpandKnownTypes. Each Rect, Point or Size is replaced in place by its double components, so the
 * argument order is kept.
 */
using System;
using System.Collections.Generic;
using System.Windows;

namespace Tobii.Tech.NETCommon.Logging.Statistics
{
    public static class StatisticsUtils
    {
        /// <summary>
        /// Public method checking arguments to statistics for known typesand converts them to array representations if applicable.
        /// </summary>
        /// <param name="arguments">Array of argument objects to be passed to statistics</param>
        public static object[] CreateArgumentArrayFrom(object[] arguments)
        {
            // Example: { "a", new Rect(1, 2, 3, 4), new Size(5, 6) } becomes { "a", 1.0, 2.0, 3.0,
            // 4.0, 5.0, 6.0 }. A null array throws in the foreach.
            return ExpandKnownTypes(arguments).ToArray();
        }


        private static List<object> ExpandKnownTypes(IEnumerable<object> arguments)
        {
            List<object> newArgumentList = new List<object>();

            foreach (object arg in arguments)
            {
                switch (arg)
                {
                    case Rect rectArgument:
                        AddRect(newArgumentList, rectArgument);
                        break;

                    case Point pointArgument:
                        AddPoint(newArgumentList, pointArgument);
                        break;

                    case Size sizeArgument:
                        AddSize(newArgumentList, sizeArgument);
                        break;

                    // Null entries match no type pattern, so they are copied through unchanged.
                    default:
                        newArgumentList.Add(arg);
                        break;
                }
            }

            return newArgumentList;
        }

        private static void AddRect(List<object> newArgumentList, Rect rectArgument)
        {
            // A Rect is written out as X, Y, Width, Height by reusing the Point and Size
            // expansions.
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
