/*
 * Holds a session id, which is valid when it differs from the invalid-session value.
 */
using Tobii.Tech.NETCommon.Interop;

namespace Tobii.Service
{
    internal sealed class SessionId
    {
        public uint Id { get; set; }
        public bool Valid => Id != Kernel32Facade.InvalidSessionId;
    }
}
