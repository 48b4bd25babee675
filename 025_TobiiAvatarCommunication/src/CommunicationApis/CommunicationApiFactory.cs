/*
 * Creates the shared-memory data buffers and command queues, each backed by a new blocking memory
 * file for the given name.
 */
using Tobii.AvatarCommunication.SharedMemory;

namespace Tobii.AvatarCommunication.CommunicationApis
{
    public class CommunicationApiFactory : ICommunicationApiFactory
    {
        public IDataBuffer CreateDataBuffer(string name, int maxSize)
        {
            return new DataBuffer(new MemoryFileFactory(), name, maxSize);
        }

        public ICommandQueue CreateCommandQueue(string name)
        {
            return new CommandQueue(new MemoryFileFactory(), name);
        }
    }
}
