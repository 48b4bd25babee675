using System;

namespace Tobii.AvatarCommunication.SharedMemory
{
    internal interface IMemoryFile : IDisposable
    {
        void SetDataAvailable(bool available);
        bool WaitForDataAvailable(TimeSpan timeout);
        bool Lock(TimeSpan timeout);
        void Unlock();

        int ReadInt32(long position);
        void Read<T>(long position, out T structure) where T : struct;
        int ReadArray<T>(long position, T[] array, int offset, int count) where T : struct;
        int ReadFastBigByteArray(byte[] byteArray, int offset, int bytesToRead);

        void Write(long position, int value);
        void Write<T>(long position, ref T structure) where T : struct;
        void WriteArray<T>(long position, T[] array, int offset, int count) where T : struct;
        void WriteFastBigByteArray(byte[] byteArray, int offset, int bytesToWrite);
    }
}
