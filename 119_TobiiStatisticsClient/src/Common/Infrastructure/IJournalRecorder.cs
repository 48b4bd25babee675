/*
 * Records a keyed journal event for one session, with any arguments.
 */
using System;

namespace Tobii.Statistics.Client.Common.Infrastructure
{
    public interface IJournalRecorder
    {
        void Record(string key, Guid session, params object[] args);
    }
}
