/*
 * Coordinates an update check across processes through two events keyed by fixed GUIDs. The
 * responder gets the start handle from TryCreateCheckForUpdatesEventWaitHandle and answers with
 * SignalCheckForUpdatesDone. CheckForUpdates runs on a pool thread, where it creates the done
 * handle, then signals start, then blocks until done.
 */
using System;
using System.Threading;
using System.Threading.Tasks;

namespace Tobii.EyeX.Interaction.Core.InterProcessUtils
{
    public class CheckForUpdateSignaller
    {
        private static readonly Guid CheckForUpdatesDoneGuid = new Guid("8616DB3D-8DCE-4A19-A9C4-A021D2BAD7F2");
        private static readonly Guid StartCheckForUpdatesGuid = new Guid("{37210479-A71F-49E5-9C3E-64904AB815BB}");
        public static bool TryCreateCheckForUpdatesEventWaitHandle(out EventWaitHandle eventWaitHandle)
        {
            return InterProcessWaitEvent.TryCreateEventWaitHandle(StartCheckForUpdatesGuid, out eventWaitHandle);
        }

        public static void SignalCheckForUpdatesDone()
        {
            InterProcessWaitEvent.SignalEvent(CheckForUpdatesDoneGuid);
        }

        public static Task<bool> CheckForUpdates()
        {
            return Task.Run(() =>
            {
                EventWaitHandle eventWaitHandle;
                // If the done handle can't be created, the task returns false and the start event
                // is never signalled.
                if (!InterProcessWaitEvent.TryCreateEventWaitHandle(CheckForUpdatesDoneGuid, out eventWaitHandle))
                {
                    return false;
                }

                try
                {
                    CheckForUpdateSignaller.SignalCheckForUpdates();

                    // WaitOne has no timeout, so the task stays incomplete until the done event is
                    // signalled.
                    return eventWaitHandle.WaitOne();
                }
                finally
                {
                    eventWaitHandle.Dispose();
                }
            });
        }

        private static void SignalCheckForUpdates()
        {
            InterProcessWaitEvent.SignalEvent(StartCheckForUpdatesGuid);
        }
    }
}
