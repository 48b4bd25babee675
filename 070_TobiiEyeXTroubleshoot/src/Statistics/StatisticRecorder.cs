using System;
using System.Collections.Generic;
using System.Windows;
using Tobii.Tech.NETCommon.Logging;
using Tobii.Statistics.Client.Common;
using Tobii.Statistics.Client.Common.Sessions;
using Tobii.Statistics.Client.Engine;

namespace Tobii.EyeX.Troubleshoot.Statistics
{
    [CLSCompliant(false)]
    public class StatisticRecorder : Utils.DisposableBaseWithoutFinalizer, IStatisticRecorder
    {
        /// <summary>
        /// Must be set, for example by StatisticsHelper.Init, before Record is called while the
        /// licence versions match.
        /// </summary>
        public UsageStatistics Statistics { get; set; }

        /// <summary>
        /// Records a key with arguments if recording is allowed, see StatisticsHelper on when recording is allowed.
        /// usage example
        /// Statistic.Record("Push button", "Button1");
        /// Statistic.Record("Toggled", true);
        /// Statistic.Record("Selected", 2, "Advanced settings");
        /// Statistic.Record("Item selected", 2.357);
        /// Statistic.Record("Submitted", 3);
        /// Statistic.Record("Screen.Resolution", 3840, 2160);
        /// Statistic.Record("Screen.Bounds", new Rect(0, 0, 3840, 2160));
        /// Statistic.Record("Screen.Resolution", new Size(3840, 2160));
        /// Statistic.Record("Mouse", new Point(150, 450));
        /// </summary>
        /// <param name="key"> and object to correcord as the key, can be an enum too </param>
        /// <param name="arguments">an object to hold any number of arguments, conforming to ES, and otherwise not - which can be handled by code below</param>
        public void Record(string key, params object[] arguments)
        {
            /*
             * Recording level is required, because it will always only record on Proper versions of EULA.
             * This also means that we will not have all start events, until EULA version match
             **/
            if (StatisticsHelper.InstalledAndAcknowledgedEulaMatches())
            {
                // Rect, Point and Size values are flattened into plain numbers before recording.
                var newArgumentList = ExpandKnownTypes(arguments);
                Statistics.Record(key, Level.TobiiUsage, newArgumentList.ToArray());
                return;
            }
            this.LogWarning("Statistics were not recording due to not matching installed and acknowledged version of EULA");
        }

        /// <summary>
        /// Submits the statistics recorded, so that they can be send, this method should be called atleast once at the end of a session (e.g. when quitting an application)
        /// </summary>
        public void Submit()
        {
            // Disposing the current statistics object flushes what has been recorded so far.
            DisposeManagedResources();
            if (StatisticsHelper.InstalledAndAcknowledgedEulaMatches())
            {
                // Init replaces Statistics with a new instance, which is then disposed right away
                // as well.
                StatisticsHelper.Init(this, "EyeX.Troubleshoot"); //Implicitly call submit
                DisposeManagedResources(); //We need to dispose of some managed resources to make sure they are submitted *after* this faulty call
                // Waits one second after disposing before returning.
                System.Threading.Thread.Sleep(1000);
                return;
            }
            this.LogWarning("Statistics were not submited due to not matching installed and acknowledged version of EULA");
        }

        private List<object> ExpandKnownTypes(IEnumerable<object> arguments)
        {
            var newArgumentList = new List<object>();
            foreach (var argument in arguments)
            {
                // A Rect becomes X, Y, Width and Height. Rect(0, 0, 3840, 2160) becomes 0, 0,
                // 3840, 2160.
                if (argument is Rect rectArgument)
                {
                    AddRect(newArgumentList, rectArgument);
                    continue;
                }
                if (argument is Point pointArgument)
                {
                    AddPoint(newArgumentList, pointArgument);
                    continue;
                }
                if (argument is Size sizeArgument)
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

        protected override void DisposeManagedResources()
        {
            try
            {
                // Exceptions during disposal are logged, not thrown, so Submit continues.
                Statistics?.Dispose();
            }
            catch (Exception ex)
            {
                this.LogError(string.Format("Exception when disposing container in {0}", "DisposeManagedResources"),
                    ex);
            }
        }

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
