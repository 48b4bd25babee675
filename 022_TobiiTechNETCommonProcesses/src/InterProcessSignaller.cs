using System;
using System.Security.AccessControl;
using System.Security.Principal;
using System.Threading;

namespace Tobii.Tech.NETCommon.Processes
{
    /// <summary>
    /// Helper class for creating/opening named events and signalling them between processes.
    /// </summary>
    public sealed class InterProcessSignaller
    {
        /// <summary>
        /// InteractiveUsers is zero, so it is always implied; HasFlag on it is always true, and the
        /// interactive rule is added for every value.
        /// </summary>
        [Flags]
        public enum AccessRights
        {
            InteractiveUsers = 0,
            Service = 1,
            FullControl = 2,
        }

        /// <summary>
        /// Wraps one handle; after Dispose every call returns false instead of throwing.
        /// </summary>
        public class EventHandler : IDisposable
        {
            private EventWaitHandle _eventHandle;

            public EventHandler(EventWaitHandle eventHandle)
            {
                _eventHandle = eventHandle;
            }

            /// <summary>
            /// Set the event to the signalled state.
            /// </summary>
            /// <returns>True if the operation succeeded and false if it failed or the handle has been disposed already.</returns>
            public bool Set()
            {
                return _eventHandle?.Set() ?? false;
            }

            /// <summary>
            /// Set the event to the non-signalled state.
            /// </summary>
            /// <returns>True if the operation succeeded and false if it failed or the handle has been disposed already.</returns>
            public bool Reset()
            {
                return _eventHandle?.Reset() ?? false;
            }


            /// <summary>
            /// Wait for the event to be signalled.
            /// </summary>
            /// <param name="millisecondsTimeout">Timeout in milliseconds.</param>
            /// <returns>True if the wait succeeded and false if timeout occurred or the handle has been disposed already.</returns>
            public bool Wait(int millisecondsTimeout = Timeout.Infinite)
            {
                return _eventHandle?.WaitOne(millisecondsTimeout) ?? false;
            }

            public void Dispose()
            {
                _eventHandle?.Dispose();
                _eventHandle = null;
            }
        }

        /// <summary>
        /// Opens the event if the name already exists; the security is applied either way, so an
        /// existing event gets its access rules replaced.
        /// </summary>
        public static EventHandler CreateEventHandler(string eventName, EventResetMode resetMode = EventResetMode.ManualReset, AccessRights accessRights = AccessRights.InteractiveUsers)
        {
            var eventWaitHandleSecurity = CreateEventWaitHandleSecurity(accessRights);

            bool createdNew;
            // The initial state false only applies when the event is newly created.
            var eventHandle = new EventWaitHandle(false, resetMode, eventName, out createdNew);
            eventHandle.SetAccessControl(eventWaitHandleSecurity);

            return new EventHandler(eventHandle);
        }

        /// <summary>
        /// Returns false with a null handler when no event of that name exists; the caller owns and
        /// must dispose a returned handler.
        /// </summary>
        public static bool OpenEventHandler(string eventName, out EventHandler eventHandler, bool setOnSuccessfulOpen = false)
        {
            if (!EventWaitHandle.TryOpenExisting(eventName, out EventWaitHandle eventHandle))
            {
                eventHandler = null;
                return false;
            }

            eventHandler = new EventHandler(eventHandle);

            if (setOnSuccessfulOpen)
            {
                eventHandler.Set();
            }

            return true;
        }

        /// <summary>
        /// Signals an existing event once and releases the handle at once; the event itself stays
        /// alive while any other process holds it.
        /// </summary>
        public static bool OpenAndSet(string eventName)
        {
            var success = OpenEventHandler(eventName, out EventHandler eventHandler, true);
            eventHandler?.Dispose();
            return success;
        }

        private static EventWaitHandleSecurity CreateEventWaitHandleSecurity(AccessRights accessRights)
        {
            // Without FullControl, Synchronize allows waiting and Modify allows Set and Reset,
            // which is all EventHandler uses.
            var rightsBitmask = accessRights.HasFlag(AccessRights.FullControl)
                ? (int) EventWaitHandleRights.FullControl
                : (int) (EventWaitHandleRights.Synchronize | EventWaitHandleRights.Modify);

            var localSystemAllowRule = new EventWaitHandleAccessRule(
                new SecurityIdentifier(WellKnownSidType.LocalSystemSid, null),
                (EventWaitHandleRights)rightsBitmask,
                AccessControlType.Allow);

            var interactiveAllowRule = new EventWaitHandleAccessRule(
                new SecurityIdentifier(WellKnownSidType.InteractiveSid, null),
                (EventWaitHandleRights) rightsBitmask,
                AccessControlType.Allow);

            var eventWaitHandleSecurity = new EventWaitHandleSecurity();
            eventWaitHandleSecurity.AddAccessRule(interactiveAllowRule);

            if (accessRights.HasFlag(AccessRights.Service))
            {
                // The system account is granted only when Service is requested, letting a service
                // open an event created by a user process.
                eventWaitHandleSecurity.AddAccessRule(localSystemAllowRule);
            }

            return eventWaitHandleSecurity;
        }
    }
}
