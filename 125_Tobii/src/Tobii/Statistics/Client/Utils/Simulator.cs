/*
 * Fills a statistics sink with n random entries, each with a key from a fixed list and a random
 * number as its only argument.
 */
using System;
using Tobii.Statistics.Client.Common;
using Tobii.Statistics.Client.Common.Sessions;

namespace Tobii.Statistics.Client.Utils
{
    public class Simulator
    {
        public static void CreateEntries(IStatistics statistics, int n)
        {
            var possibleEntries = new string[] {
                "mouse.up",
                "mouse.down",
                "x.y",
                "common.something.long",
                "feature.is.enabled",
                "y.x",
                "app.start",
                "app.end",
                "key.pressed"
            };

            var r = new Random();
            // An n of zero or less records nothing.
            for (var i = 0; i < n; i++)
            {
                int r1 = r.Next(0, possibleEntries.Length);
                int r2 = r.Next();
                
                // r1 covers every index of possibleEntries, and r2 is a non-negative int.
                statistics.Record(possibleEntries[r1], Level.GeneralStats, r2);
            }
        }
    }
}
