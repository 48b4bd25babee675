namespace Tobii.AvatarCommunication.CommunicationApis
{
    public interface ICommunicationApiFactory
    {
        IDataBuffer CreateDataBuffer(string name, int maxSize);

        ICommandQueue CreateCommandQueue(string name);
    }
}
