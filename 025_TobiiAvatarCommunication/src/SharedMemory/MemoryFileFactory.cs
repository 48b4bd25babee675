/*
 * Creates the mutex-and-event backed memory file.
 */
namespace Tobii.AvatarCommunication.SharedMemory
{
    internal class MemoryFileFactory : IMemoryFileFactory
    {
        public IMemoryFile CreateBlocking(string name, int maxBufferSize)
        {
            return new MemoryFileBlocking(name, maxBufferSize);
        }
    }
}
