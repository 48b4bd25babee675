/*
 * Times an operation. Each of times1 rounds runs the operation times2 times, and the result is the
 * average duration of a round, not of a single call.
 */
using System;
using Tobii.Tech.NETCommon.Timing;

namespace Tobii.EyeX.Common.Utils
{
    public class PerformanceTester
    {
        public static double Test(int times1, int times2, Action operation)
        {
            var timer = new Timestamper();

            var total = 0.0;
            for (var i = 0; i < times1; i++)
            {
                var start = timer.GetTimestampMs();

                for (var j = 0; j < times2; j++)
                    operation();

                total += timer.GetTimestampMs() - start;
            }

            // Example: 10 rounds of 100 calls totalling 50 ms give 5, or 0.05 per call. A times1
            // of zero divides 0.0 by 0 and gives NaN.
            return total / times1;
        }

        public static void Test(string caption, int times1, int times2, Action operation)
        {
            var result = Test(times1, times2, operation);
            Console.WriteLine("{0}; {1}", caption, result);
        }
    }
}
