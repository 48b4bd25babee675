/*
 * Base for recorders whose work runs on a thread of its own. Start launches RecordInBackground on
 * a background thread and returns at once, so recording goes on after the caller moves on.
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
            var thread = new Thread(() =>
                {
                    try
                    {
                        RecordInBackground();
                    }
                    catch (Exception exception)
                    {
                        // Any failure ends the thread after two warnings; without this catch, an
                        // unhandled exception on the thread would terminate the process.
                        Logger.Warning("Unable to create background recorder.");
                        Logger.Warning(exception.ToString());
                    }
                })
                {
                    Name = "Statistics Background Recorder",
                    IsBackground = true,
                };

            thread.Start();

            // Returns this instance typed as T for chaining; the cast throws InvalidCastException
            // if T is not the recorder's runtime type.
            return (T) this;
        }
    }
}
