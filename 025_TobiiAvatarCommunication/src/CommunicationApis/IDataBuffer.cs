using System;

namespace Tobii.AvatarCommunication.CommunicationApis
{
    public interface IDataBuffer : IDisposable
    {
        bool Put(byte[] data, TimeSpan timeout);

        bool Get(byte[] data, TimeSpan timeout);
    }
}
