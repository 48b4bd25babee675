/*
 * Mixes one-way notices with request-reply calls. Through these calls the server asks the client
 * about the client's own UI objects: it hit-tests a point, looks up, focuses or activates an
 * object by Guid.
 */
namespace Tobii.QuavaRia.Common.ServiceContracts
{
    using System;
    using System.ServiceModel;
    using System.Windows;
    using Data;
    using ServiceBase;

    [ServiceContract]
    public interface IInteractionServiceCallback
    {
        [OperationContract(IsOneWay = true)]
        [EventIdentifier(EyeControlServiceEventId.WindowsControlEnabledChanged)]
        void OnWindowsControlEnabledChanged(bool isEnabled);

        /// <summary>
        /// Not one-way: the server waits for the client's ClientObjectData reply, so a slow client
        /// handler delays the server.
        /// </summary>
        [OperationContract]
        ClientObjectData QueryPoint(Point point);

        [OperationContract]
        ClientObjectData QueryObject(Guid objectId);

        /// <summary>
        /// Request-reply; the bool answer comes from the client.
        /// </summary>
        [OperationContract]
        bool SetFocusedObject(Guid objectId);

        /// <summary>
        /// One-way, unlike the three calls before it, so the server gets no confirmation of the
        /// activation.
        /// </summary>
        [OperationContract(IsOneWay = true)]
        void ActivateObject(Guid objectId, ActivationAction action);

        [OperationContract(IsOneWay = true)]
        [EventIdentifier(EyeControlServiceEventId.InteractionModeChanged)]
        void OnInteractionModeChanged(InteractionMode interactionMode);
    }
}
