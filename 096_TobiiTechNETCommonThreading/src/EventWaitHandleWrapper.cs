/*
 * Implements IEventWaitHandleWrapper by passing the name straight to
 * EventWaitHandle.TryOpenExisting, returning its result and handle.
 */
using System.Threading;

namespace Tobii.Tech.NETCommon.Threading
{
    public class EventWaitHandleWrapper : IEventWaitHandleWrapper
    {
        public bool TryOpenExisting(string name, out EventWaitHandle result)
        {
            return EventWaitHandle.TryOpenExisting(name, out result);
        }
    }
}
