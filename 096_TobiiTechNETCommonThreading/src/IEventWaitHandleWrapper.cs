/*
 * Declares a lookup of an existing named EventWaitHandle, returning success and the handle.
 */
using System.Threading;

namespace Tobii.Tech.NETCommon.Threading
{
    public interface IEventWaitHandleWrapper
    {
        bool TryOpenExisting(string name, out EventWaitHandle result);
    }
}
