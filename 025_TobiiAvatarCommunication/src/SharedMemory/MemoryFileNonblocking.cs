/*
 * Gives unsynchronized bulk access: the lock and event methods stay the base no-ops, and both
 * calls copy to or from the start of shared memory.
 */
namespace Tobii.AvatarCommunication.SharedMemory
{
    internal class MemoryFileNonblocking : MemoryFileBase
    {
        public MemoryFileNonblocking(string name, long maxSize) : base(name, maxSize)
        {
        }

        public virtual void Read(byte[] buffer, int offset, int length)
        {
            ReadFastBigByteArray(buffer, offset, length);
        }

        public virtual void Write(byte[] buffer, int offset, int length)
        {
            WriteFastBigByteArray(buffer, offset, length);
        }
    }
}
