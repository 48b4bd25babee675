namespace Tobii.AvatarCommunication.SharedMemory
{
    internal interface IMemoryFileFactory
    {
        IMemoryFile CreateBlocking(string name, int maxBufferSize);
    }
}
