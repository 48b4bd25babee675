/*
 * Base for recorders whose work runs once on a separate background thread started by Start, where
 * a failure is logged rather than thrown.
 */
using System;
using System.Threading;
using Tobii.Statistics.Client.Common;
using Tobii.Statistics.Client.Common.Infrastructure;

namespace Tobii.Statistics.Client.Recorders
{
    public abstract class BackgroundRecorder : BaseRecorder
    {
        protected abstract void RecordInBackground();

        protected BackgroundRecorder(IStatistics statistics, ILogger logger, string prefix = "") : base(statistics, logger, prefix)
        {
        }

        public T Start<T>() where T : BackgroundRecorder
        {
            // IsBackground lets the process exit while recording is still running. An exception
            // ends the thread after two warnings.
            var thread = new Thread(() =>
            {
                try
                {
                    RecordInBackground();
                }
                catch (Exception e)
                {
                    Logger.Warning("Unable to create background recorder.");
                    Logger.Warning(e.ToString());
                }
            })
            { Name = "Statistics Background Recorder", IsBackground = true };
            thread.Start();

            // Returns at once, before recording finishes. The cast through object lets a subclass
            // chain Start onto its constructor, and it throws if T is not this instance's type.
            return (T)(object)this;
        }
    }
}
